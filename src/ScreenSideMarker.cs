/*
 * Draws an edge-of-screen arrow toward each Marine outside the camera view and fades each arrow in
 * or out over time. LateUpdate finds every Marine and uses its selection colour, which is consumed
 * and cleared, or else its special colour. It passes that colour to DrawMarkerIfNeeded.
 * GetMarkerPosition casts a viewport-space ray from the screen centre toward the object and stops
 * at the nearest of four inset border planes. It then converts that point back to world space just
 * past the near clip plane. The fade alpha is stored on the object through HasDirectionalArrow, so
 * it carries over between frames.
 */
using UnityEngine;

public class ScreenSideMarker : MonoBehaviour
{
    public Material marineSideMarker;
    public Material marineSelectMarker;

    private static ScreenSideMarker instance = null;

    /// <summary>
    /// This viewport margin means an object counts as off-screen only once it is more than this far
    /// past an edge.
    /// </summary>
    public float distance = 0.03f;
    public float markerScale = 1;
    Transform t;
    Plane left, right, top, bottom;
    Mesh drawMesh;
    SpriteMesh sideMesh;
    MaterialPropertyBlock mpb;
    int defaultLayer;
    int colorId;
    public float arrowFadeSpeed = 2;

    void Awake()
    {
        if (instance != null) { Destroy(instance); }
        instance = this;
        colorId = Shader.PropertyToID("_Color");
    }

    // Use this for initialization
    void Start()
    {
        t = Camera.main.transform;

        // Border planes in viewport space, where each axis runs from 0 to 1. The left inset is
        // wider than the right.
        left = new Plane(Vector3.right, new Vector3(0.13f, 0, 0));
        right = new Plane(Vector3.right, new Vector3(0.97f, 0, 0));
        top = new Plane(Vector3.up, new Vector3(0, 0.95f, 0));
        bottom = new Plane(Vector3.up, new Vector3(0, 0.05f, 0));

        sideMesh = new SpriteMesh("side");
        sideMesh.Clear();
        mpb = new MaterialPropertyBlock();
        sideMesh.AddSprite(new Vector3(0, 0, 0), markerScale * 0.5f);
        drawMesh = sideMesh.UpdateMesh();

        drawMesh.RecalculateBounds();

        defaultLayer = LayerMask.NameToLayer("Default");
    }

    void OnDestroy()
    {
        if (sideMesh != null)
        {
            sideMesh.Destroy();
            sideMesh = null;
            drawMesh = null;
        }
    }
    public static void DrawMarkerIfNeeded(Vector3 objectPos, HasDirectionalArrow hasArrow, Color col)
    {
        if (instance == null) { return; }
        instance.DrawMarkerIfNeededImpl(objectPos, instance.marineSideMarker, hasArrow, col);
    }

    public static void DrawMarkerIfNeeded(Vector3 objectPos, Material mat, HasDirectionalArrow hasArrow, Color col)
    {
        if (instance == null) { return; }
        if (mat == null) { return; }
        instance.DrawMarkerIfNeededImpl(objectPos, mat, hasArrow, col);
    }

    void DrawMarkerIfNeededImpl(Vector3 objectPos, Material mat, HasDirectionalArrow hasArrow, Color col)
    {
        Vector3 markerPos;
        float markerRot;
        // While the object is off-screen, alpha rises by arrowFadeSpeed per second. While it is
        // on-screen, alpha falls. It is clamped to 0..1, so a speed of 2 reaches full in half a
        // second.
        float alpha = hasArrow.GetArrowAlpha();
        if (instance.GetMarkerPosition(objectPos, out markerPos, out markerRot))
        {
            alpha += Time.deltaTime * arrowFadeSpeed;
            alpha = Mathf.Clamp01(alpha);
            col.a *= alpha;
            instance.DrawMarker(markerPos, markerRot, mat, col);
        }
        else
        {
            alpha -= Time.deltaTime * arrowFadeSpeed;
            alpha = Mathf.Clamp01(alpha);
        }
        hasArrow.SetArrowAlpha(alpha);
    }

    void DrawMarker(Vector3 markerPos, float rotationAngle, Material mat, Color col)
    {
        Matrix4x4 m = Matrix4x4.TRS(markerPos, Quaternion.Euler(0, rotationAngle, 0), Vector3.one);
        mpb.Clear();
        mpb.AddColor(colorId, col);
        Graphics.DrawMesh(drawMesh, m, mat, defaultLayer, Camera.main, 0, mpb);
    }

    void LateUpdate()
    {
        object[] marines = FindObjectsOfType(typeof(Marine));
        foreach (Marine marine in marines)
        {
            Color col = marine.selectedColor;
            // A selected colour is used for one frame and then reset to clear, so the selection
            // must be set again every frame to stay visible.
            if (col.a < 0.01f)
            {
                col = marine.specialColor;
            }
            else
            {
                marine.selectedColor = Color.clear;
            }
            DrawMarkerIfNeeded(marine.GetVisualPosition(), marineSideMarker, marine, col);
        }
    }

    bool GetMarkerPosition(Vector3 objectPos, out Vector3 markerPos, out float rotationAngle)
    {
        rotationAngle = 0;
        markerPos = Vector3.zero;

        Vector3 vpPos = Camera.main.WorldToViewportPoint(objectPos);

        // The left test carries the extra left border, matching the wider left inset of the frame.
        if (vpPos.x - Screen.leftBorder + distance < 0f
            || vpPos.x - distance > 1f
            || vpPos.y + distance < 0f
            || vpPos.y - distance > 1f)
        {
            // The ray runs from the viewport centre (0.5, 0.5) toward the object. The nearest
            // plane hit is where it leaves the inset frame.
            Ray r = new Ray(new Vector3(0.5f, 0.5f, 0), vpPos - new Vector3(0.5f, 0.5f, 0));

            float minDist = float.PositiveInfinity;
            float leftDist = float.PositiveInfinity;
            float rightDist = float.PositiveInfinity;
            float topDist = float.PositiveInfinity;
            float bottomDist = float.PositiveInfinity;

            if (left.Raycast(r, out leftDist))
            {
                if (leftDist < minDist)
                    minDist = leftDist;
            }
            if (right.Raycast(r, out rightDist))
            {
                if (rightDist < minDist)
                    minDist = rightDist;
            }
            if (top.Raycast(r, out topDist))
            {
                if (topDist < minDist)
                    minDist = topDist;
            }
            if (bottom.Raycast(r, out bottomDist))
            {
                if (bottomDist < minDist)
                    minDist = bottomDist;
            }

            markerPos = Camera.main.ViewportToWorldPoint(r.GetPoint(minDist));
            Vector3 camPos = t.position;
            // Marker and camera reference are set to the same height, slightly farther below the
            // camera than the near clip distance, so the heading depends only on x and z.
            camPos.y = markerPos.y = t.position.y - Camera.main.nearClipPlane - 0.01f;
            Vector3 dif = markerPos - camPos;
            // Heading in degrees from the camera to the marker in the xz plane, offset by -90.
            rotationAngle = Mathf.Rad2Deg * Mathf.Atan2(dif.z, -dif.x) - 90;
            return true;
        }
        return false;
    }
}
