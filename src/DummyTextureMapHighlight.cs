using UnityEngine;

[ExecuteInEditMode]
public class DummyTextureMapHighlight : MonoBehaviour
{
	public Texture2D whiteTex;
	
	void Update()
	{
		//Instead of having to be committed to the texture database, just assign it here, so the dev can pick it in the editor
		if (whiteTex != null)
		{
			Shader.SetGlobalTexture("_VisibilityMask", whiteTex);
		}
	}
	
}
