/*
 * Marine that starts holding ammoBox, mirrors its special state into InGameGUI.showSpecial, and
 * ignores being spotted.
 */
using UnityEngine;

public class Grenadier : Marine {
	public ConsumeableContainer ammoBox;

	protected void Awake() {
		base.Awake();
		PickupNewConsumeable(ammoBox);
	}
	protected override void ActivateSpecial() {
		InGameGUI.showSpecial=true;
	}
	protected override void DeactivateSpecial() {
		InGameGUI.showSpecial=false;
	}
	public override void IsSpotted() {
		// nothing
	}
}
