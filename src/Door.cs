/*
 * Makes its map tile a solid wall while closed and floor while open, switching its material and
 * playing a sound on each change. Closing also kills any actor standing on the tile, with squash
 * damage.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class Door : MapObject {
	
	public string doorIdentifier;
	public bool upDown;
	
	public Material closedMaterial;
	public Material openMaterial;
	
	public SoundSet soundOpen;
	public SoundSet soundClose;
	
	public bool closed = true;
	
	protected override void Awake() {
		base.Awake();
		UpdateTile();
	}
	
	void UpdateTile()
	{
		GetTile().type = (closed ? TileType.SolidWall : TileType.Floor);
		UpdateMaterial();
	}
	
	public void UpdateMaterial()
	{
		if(renderer != null)
		{
			renderer.sharedMaterial = closed ? closedMaterial : openMaterial;
		}
		// The rotation is set on every state change: upDown gives a quarter turn about the
		// vertical axis, otherwise no turn.
		transform.rotation = Quaternion.Euler(0, upDown ? 90 : 0, 0);
	}
	
	public void Open()
	{
		closed = false;
		SoundManager.Play(soundOpen, transform.position);
		UpdateTile();
	}
	
	public void Close()
	{
		closed = true;
		SoundManager.Play(soundClose, transform.position);
		
		CompactTile t = GetTile();
		if(t.occupiesMe != null)
		{
			t.occupiesMe.Death(DamageType.Squash);
		}
		
		UpdateTile();
	}
}
