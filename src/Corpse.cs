/*
 * Fades a dead actor's body over fadeTime seconds, then destroys it; for a Marine that is not a
 * StaticMarine it also shrinks a view area to zero.
 */
using UnityEngine;

public class Corpse : ArmedSprite {
	private float fadeStart;
	private bool fadeView=false;
	private float visibilityRange=1.0f; // set in init
	public float fadeTime=3.0f;

	private Color deathColor=Color.white;
	public void Init(Actor original, DamageType damageType) {
		fadeStart=Time.time;
		if(original is Marine && !(original is StaticMarine)) {
			visibilityRange=original.visibilityRange;
			fadeView=true;
		}
	}
	private void Update() {
		// After 1.5 s with fadeTime 3, phase is 0.5: alpha 0.5 and half the view range.
		float phase=(Time.time-fadeStart)/fadeTime;
		if(phase>1.0f) {
			Destroy(gameObject);
			return;
		}
		if(fadeView) {
			VisibilityHighlight.AddViewArea(transform.position,Mathf.Lerp(visibilityRange,0,phase));
		}
		Color color=deathColor;
		color.a=1.0f-phase;
		if(renderer!=null && renderer is MeshRenderer) {
			renderer.material.color=color;
		}
	}
}
