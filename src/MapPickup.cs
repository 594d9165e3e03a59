using UnityEngine;
using Random = UnityEngine.Random;

// _Pickup_ objects act as _when_ the screen gets popup info, when the player walks over them
public class MapPickup : PopuppingObject {
	
	private bool used = false;
	
	protected bool IsHeldFirstTime()
	{
		// Returns true only on the first frame a marine is on the tile, never again afterwards.
		if(used)
		{
			return false;			
		}
		
		if(IsHeld())
		{
			used = true;
		}
		return used;
	}	
}
