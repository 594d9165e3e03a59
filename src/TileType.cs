using UnityEngine;

// Common enums, interfaces, and other stand-alone types go here

public interface HasDirectionalArrow
{
	// retrieve
	float GetArrowAlpha(); 

	// change alpha
	void SetArrowAlpha(float alpha); 
}

public enum MapToolState
{
	Wall, 
	Tile, 
	Object, 
	/// <summary>
	/// Count of tools, not a tool itself.
	/// </summary>
	nTools, 
}

public enum SpeechCategory
{
	NotSpeech = 0, 
	Marine = 1, 
	Computer = 2, 
	/// <summary>
	/// Count of categories; keep it last.
	/// </summary>
	NumberOfCategories
}

public enum GUIKey
{
    SpecialPopup = 1000,
}

[System.Serializable()]
public enum TileType
{
    Floor,
    SolidWall
}
