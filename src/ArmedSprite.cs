/*
 * Builds its sprite on Awake, aims with the weapon pivot's offset allowed for, and maps walk and
 * shoot phases to sprite pictures.
 */
using UnityEngine;

public class ArmedSprite : ObjectSprite {
	public SpriteSetup spriteSetup=new SpriteSetup();

	protected override void Awake() {
		base.Awake();
		spriteSetup.BuildSprite(gameObject);
	}
	public Vector3 GetFaceDirection(Vector3 target) {
		Vector3 relDir=target-myTransform.position;
		relDir.y=0;
		float length=relDir.magnitude;
		// Rotating the aim vector by this angle lets the sideways-offset weapon pivot, not the
		// center, line up on the target.
		float cosA=-spriteSetup.ScaledRelWeaponPivot().x/length;
		float sinA=Mathf.Sqrt(1-cosA*cosA);
		Vector3 absDir=
			new Vector3(
			sinA*relDir.x+cosA*relDir.z,
			0,
			-cosA*relDir.x+sinA*relDir.z
			);
		return absDir;
	}
	public Vector3 GetWeaponPivot() {
		Vector2 relPoint=spriteSetup.ScaledRelWeaponPivot();
		return myTransform.TransformPoint(new Vector3(relPoint.x,0,relPoint.y));
	}
	public void SetWalkPicture(float phase) {
		int picNum=Mathf.FloorToInt(Mathf.Clamp01(phase)*0.99f*spriteSetup.walkTiles);
		spriteSetup.SetPicture(picNum);
	}
	public void SetShootPicture(float phase) {
		// Slot 0 and the last slot show the attack pose; the other slots follow the walk pictures.
		int picNum=Mathf.FloorToInt(Mathf.Clamp01(phase)*0.99f*(spriteSetup.shootTiles+2));
		if(picNum<1 || picNum>spriteSetup.shootTiles) {
			picNum=0; // attack pose
		}
		else {
			picNum+=spriteSetup.walkTiles-1;
		}
		spriteSetup.SetPicture(picNum);
	}
	private void OnDestroy() {
		spriteSetup.OnDestroy();
	}
}
