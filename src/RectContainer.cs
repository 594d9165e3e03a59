/*
 * Holds a label, rect and flavour and music names, and fetches the flavour image from
 * FlavorManager by name.
 */
using UnityEngine;

public class RectContainer : MonoBehaviour
{
	public string label = string.Empty;
	public Rect rect = new Rect(0, 0, 44, 44);
	public string flavourName = string.Empty;
	public string music = string.Empty;
	
	public Texture2D GetFlavourImage()
	{
		return FlavorManager.GetImage(flavourName);
	}
}
