/*
 * Campaign data fields added to the label, rect, flavour image and music of RectContainer.
 */
using UnityEngine;

public class CampaignContainer : RectContainer
{
	public string description;
	public bool hidden;
	public bool unlockForFree;
	public string lockedName = string.Empty;
	public string appStoreProductKey = string.Empty;
}
