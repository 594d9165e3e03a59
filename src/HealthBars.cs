/*
 * Draws a curved health indicator under every marine and creep each frame, and turns bar requests
 * from other code into particles. Start builds the quad, the property block and the shader ids, so
 * it must run before Update. Update reads both actor lists and computes each health fraction,
 * dimming the colours of stealthed actors. DrawHealthCurve then queues the quad with per-draw
 * angle and colour values. The static RequestBar appends three particles per bar to a shared list.
 * LateUpdate copies that list into the emitter and clears it, so requests count only if made
 * before LateUpdate.
 */
using UnityEngine;
using System.Collections.Generic;

public class HealthBars : MonoBehaviour {
  MaterialPropertyBlock mpb;
  public float scaleCurve = 1.2f;  
  public Material healthCurveMaterial;  
  SpriteMesh healthMesh;
  Mesh drawMesh;
  int defaultLayer;
  Camera mainCam;
  int angleId, color1Id, color2Id;
  public float lowAngle = 3.85f;
  public float highAngle = 5.51f;
  public Color unHealthyColor = new Color(0.75f, 0f, 0f, 1f);
  public Rect healthSpriteRect = new Rect(0.5f, 0.2f, 0.5f, 0.8f);  // sprite percent values of x, y, width, height for health sprite.  
  /// <summary>
  /// Static, so it is shared by every instance. RequestBar fills it and LateUpdate empties it each
  /// frame.
  /// </summary>
  static List<Particle> requestedParticles = new List<Particle>();
  Quaternion rotateToBottom = Quaternion.identity;

  void Start() {  
    mpb = new MaterialPropertyBlock();
    healthMesh = MakeHealthMesh();
    drawMesh = healthMesh.UpdateMesh();
    drawMesh.RecalculateBounds();
    defaultLayer = LayerMask.NameToLayer("Default");
    mainCam = Camera.main;
    angleId = Shader.PropertyToID("_CooldownAngle");
    color1Id = Shader.PropertyToID("_Color");
    color2Id = Shader.PropertyToID("_Color2");
    rotateToBottom = Quaternion.Euler(0f, 90f, 0f);
  }

  SpriteMesh MakeHealthMesh() {
    SpriteMesh mesh = new SpriteMesh("health");
    mesh.Clear();
    Rect texRect = healthSpriteRect;
    // Each corner recentres a corner of healthSpriteRect by subtracting 0.5, scales it by
    // scaleCurve and lifts it one unit. The rect corner is also the UV. With the default rect, x
    // spans 0 to 0.6.
    var ll = mesh.AddPoint(new Vector3(texRect.xMin - 0.5f, 0f, texRect.yMin - 0.5f) * scaleCurve + Vector3.up, new Vector2(texRect.xMin, texRect.yMin));
    var lr = mesh.AddPoint(new Vector3(texRect.xMax - 0.5f, 0f, texRect.yMin - 0.5f) * scaleCurve + Vector3.up, new Vector2(texRect.xMax, texRect.yMin));
    var ul = mesh.AddPoint(new Vector3(texRect.xMin - 0.5f, 0f, texRect.yMax - 0.5f) * scaleCurve + Vector3.up, new Vector2(texRect.xMin, texRect.yMax));
    var ur = mesh.AddPoint(new Vector3(texRect.xMax - 0.5f, 0f, texRect.yMax - 0.5f) * scaleCurve + Vector3.up, new Vector2(texRect.xMax, texRect.yMax));
    mesh.AddTriangle(ll, ul, lr);
    mesh.AddTriangle(lr, ul, ur);
    return mesh;
  }

  void OnDestroy() {
    if (healthMesh != null) {
      healthMesh.Destroy();
    }
    healthMesh = null;
    drawMesh = null;
  }

  void Update() {
    // Without a material no curves are drawn, though LateUpdate still flushes requested bars.
    if (healthCurveMaterial == null) {
      return;
    }
    AddHealthBars(Actor.GetMarines(), critters:false);
    AddHealthBars(Actor.GetCreeps(), critters:true);
  }

  /// <summary>
  /// The bars requested this frame are handed to the particle emitter, which shows them until the
  /// next frame's requests replace them.
  /// </summary>
  void LateUpdate() {
    if (particleEmitter != null) {
      particleEmitter.particles = requestedParticles.ToArray();
    }
    requestedParticles.Clear();
  }

  public static void RequestBar(Vector3 position, float progress, Color highColor, Color lowColor) {
    RequestBar(position, progress, highColor, lowColor, 0.1f);
  }
  public static void RequestBar(Vector3 position, float progress, Color highColor, Color lowColor, float barHeight) {
    Particle p = new Particle();
    // The requested y is replaced, so every bar sits at height 3.
    position.y = 3f;
    p.energy = 1f;
    p.startEnergy = 1f;
    //Background
    p.position = position + Vector3.right * 0.5f;
    p.color = Color.black;
    p.size = 0.05f + barHeight;
    p.velocity = Vector3.right;
    requestedParticles.Add(p);
    //Low health
    p.size = barHeight;
    p.color = lowColor;
    p.position = position + Vector3.right*0.5f + Vector3.up*0.05f;
    requestedParticles.Add(p);
    //High health
    p.position = position + Vector3.up * 0.1f + Vector3.right *(progress - 0.5f);
    p.color = highColor;
    p.velocity = Vector3.right * progress;
    requestedParticles.Add(p);
  }

  void AddHealthBars<T>(List<T> actors, bool critters) where T : Actor {
    for (int i = 0; i < actors.Count; i++) {
      Actor a = actors[i];
      // For example, 30 of 120 health gives 0.25.
      float healthAmount = a.currentHealth / a.health; // the percent of the health that is full

      var unHealthyColor = this.unHealthyColor;
      var healthyColor = a.healthColor;

      // Both colour alphas are multiplied by the current stealth alpha.
      if (a.IsStealthed()) {
        unHealthyColor.a *= a.currentStealthColor.a;     // stealth
        healthyColor.a *= a.currentStealthColor.a;
      }

      DrawHealthCurve(a.GetVisualPosition(), healthAmount, healthyColor, unHealthyColor);
    }
  }

  void DrawHealthCurve(Vector3 position, float progress, Color healthColor, Color badColor) {
    mpb.Clear();
    // Mathf.Lerp clamps progress to 0..1, so the angle stays between lowAngle and highAngle.
    // Progress 0.5 gives 4.68.
    mpb.AddFloat(angleId, Mathf.Lerp(lowAngle, highAngle, progress));    
    mpb.AddColor(color1Id, healthColor);
    mpb.AddColor(color2Id, badColor);    
    Graphics.DrawMesh(drawMesh, position, rotateToBottom, healthCurveMaterial, defaultLayer, mainCam, 0, mpb);  
  }  

}
