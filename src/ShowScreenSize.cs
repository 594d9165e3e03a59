/*
 * Draws the current screen width and height as "width,height" in the top-left corner.
 */
using UnityEngine;

public class ShowScreenSize : MonoBehaviour {
	
    // Show the GUI
    void	OnGUI()
    {
	 	GUI.Label(new Rect(0, 0, 100, 30), string.Empty + Screen.width + "," + Screen.height );
	}
}
