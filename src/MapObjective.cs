/*
 * Subclasses set satisfied, and the first time it becomes true the objective text is logged. Each
 * LateUpdate shows the held or vacant material to match the state and, while unsatisfied, draws an
 * off-screen side marker. It also stores the directional arrow's last alpha.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public abstract class MapObjective : MapObject, HasDirectionalArrow {
	
	public string objectiveText = string.Empty;
	public Material heldMaterial;
	public Material vacantMaterial;
	public Material sideMarkerMaterial;
	
	private bool _satisfied = false;
	private float lastAlpha = 0;
	private bool satisfiedOnce = false;

	public float GetArrowAlpha()
	{
		return lastAlpha;
	}

	public void SetArrowAlpha( float alpha )
	{
		lastAlpha = alpha;
	}
	
	protected bool satisfied {
		get {
			return _satisfied;
		}
		set {
			_satisfied = value;
			// satisfiedOnce makes this fire only on the first change to true; later resets and
			// re-satisfies stay silent.
			if(satisfied && !satisfiedOnce)
			{
				satisfiedOnce = true;
				SatisfyEvent();
			}
		}
	}
	
	protected override void Awake ()
	{
		base.Awake();
		
		if(heldMaterial == null && vacantMaterial == null && renderer != null)
		{
			renderer.enabled = false;
		}
		
		if(heldMaterial != null){
			// 2900 sits just before Unity's Transparent queue at 3000.
			heldMaterial.renderQueue = 2900;
		}
		if(vacantMaterial != null){
			vacantMaterial.renderQueue = 2900;
		}
	}

	protected bool IsHeld()
	{
		Actor a = GetTile().occupiesMe;
		// A StaticMarine on the tile does not count as holding it.
		if(a != null && a is Marine && !(a is StaticMarine))
		{
			return true;
		}
		return false;
	}
	
	public bool IsSatisfied()
	{
		return satisfied;
	}
	
	void SatisfyEvent()
	{
		if(objectiveText != string.Empty)
		{
			Debug.Log(objectiveText);
		}
	}
	
	void LateUpdate()
	{
		if(sideMarkerMaterial != null && !satisfied)
		{
			ScreenSideMarker.DrawMarkerIfNeeded(transform.position, this, sideMarkerMaterial.color);
		}
		if(renderer != null)
		{
			if(satisfied)
			{
				renderer.material = heldMaterial;
			}
			else
			{
				renderer.material = vacantMaterial;
			}
		}
	}
}
