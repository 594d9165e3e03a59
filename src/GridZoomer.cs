/*
 * Draws a large translucent grid mesh around a reference position, snapped to multiples of the
 * zoom step. It uses one persistent instance: the first object to wake claims the static slot, and
 * the static Draw forwards to it. Draw does nothing before that. Each call builds the mesh on
 * first use, with a size taken from the screen dimensions. It then builds a placement matrix, sets
 * a grey colour faded by the caller and scrolls a texture over time before queuing the mesh with
 * the main camera. OnDestroy releases the mesh and the copied material.
 */
using UnityEngine;

public class GridZoomer : MonoBehaviour {
  /// <summary>
  /// Set by the first instance to wake. Any later instance destroys its own game object, so Draw
  /// reaches only one object.
  /// </summary>
  static GridZoomer _instance = null;
  void Awake() {
    if (_instance != null) {
      Destroy(gameObject);
      return;
    }
    _instance = this;
    DontDestroyOnLoad(this);
    if (gridMeshMaterial != null) {
      // A separate copy of the editor material, so that DrawImpl's per-frame SetTextureOffset
      // changes this copy instead of the assigned asset.
      _gridMeshMaterial = new Material(gridMeshMaterial.shader);
      _gridMeshMaterial.CopyPropertiesFromMaterial(gridMeshMaterial);
    }
  }

  
  public Material gridMeshMaterial;  // assigned in editor
  GridMesh gridMesh;
  Material _gridMeshMaterial;
  int gridWidth = 1;
  int gridHeight = 1;

  public static void Draw(float zoom, Vector3 referencePos, float fade, Vector3 offsetPos) {
    if (_instance != null) {
      _instance.DrawImpl(zoom, referencePos, fade, offsetPos);
    }
  }

  const float fieldSize = 40.0f;

  void DrawImpl(float zoom, Vector3 referencePos, float fade, Vector3 offsetPos) {
    GetGridMesh();
    
    // World height of one pixel for the orthographic main camera. For example, orthographicSize 5
    // over a 1000-pixel-high screen gives 0.01.
    float cubeSize = 1.0f * Camera.main.orthographicSize * 2 / Screen.realHeight;
    var worldPos = referencePos;
    // Snaps to a multiple of zoom, then adds the fractional part of the offset scaled by zoom. For
    // example, x 7.3 with zoom 2 gives floor(3.65) * 2 = 6.
    worldPos.x = Mathf.Floor(worldPos.x / zoom) * zoom - cubeSize * 0.5f + Mathf.Repeat(offsetPos.x, 1.0f) * zoom;
    worldPos.z = Mathf.Floor(worldPos.z / zoom) * zoom - cubeSize * 0.75f + Mathf.Repeat(offsetPos.z, 1.0f) * zoom;
    worldPos.y = 2.0f;
    // Recentres the grid, which spans gridWidth by gridHeight cells of size zoom, on the snapped
    // point.
    worldPos -= new Vector3(gridWidth * 0.5f, 0.0f, gridHeight * 0.5f) * zoom;
    var gridMatrix = Matrix4x4.identity;
    // Scales mesh x and z by zoom; mesh y feeds cubeSize into both x and z.
    gridMatrix.SetColumn(0, new Vector4(zoom, 0.0f, 0.0f, 0.0f));
    gridMatrix.SetColumn(1, new Vector4(cubeSize, 0.0f, cubeSize, 0.0f));
    gridMatrix.SetColumn(2, new Vector4(0.0f, 0.0f, zoom));
    gridMatrix = Matrix4x4.TRS(worldPos, Quaternion.identity, Vector3.one) * gridMatrix;

    int layer = LayerMask.NameToLayer("Default");
    var props = new MaterialPropertyBlock();

    // Non-HD screens get 70% of the fade, and the final alpha is half of that.
    if (!Screen.isHD) {
      fade *= 0.7f;
    }
    Color color = new Color(0.5f, 0.5f, 0.5f, fade * 0.5f);
    props.AddColor("_Color", color);

    // Cycles from 0 to 1 every ten seconds.
    float animation = Mathf.Repeat(Time.time * 0.1f, 1.0f);
    
    if (_gridMeshMaterial != null) {
    _gridMeshMaterial.SetTextureOffset("_OppositeTex", new Vector2(0, -animation));
    Graphics.DrawMesh(gridMesh.mesh, gridMatrix, _gridMeshMaterial, layer, Camera.main, 0, props);
    }
  }
  void OnDestroy() {
    if (gridMesh != null) {
      gridMesh.Destroy();
    }
    if (_gridMeshMaterial != null) {
      Destroy(_gridMeshMaterial);
    }
  }

  GridMesh GetGridMesh() {
    if (gridMesh != null) {
      return gridMesh;
    }
    gridMesh = new GridMesh();
    // At 1920x1080 this gives 24 * 8 + 8 = 200 by 14 * 8 + 8 = 120. The sizes stay fixed after the
    // first build.
    gridWidth = Mathf.RoundToInt(Screen.width / 80.0f) * 8 + 8; 
    gridHeight = Mathf.RoundToInt(Screen.height / 80.0f) * 8 + 8;
    gridMesh.Build(gridWidth, gridHeight); 
    return gridMesh;
  }
}
