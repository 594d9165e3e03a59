/*
 * Abstract base for GUI states: subclasses supply Setup, Cleanup and Draw; Enter and the update
 * hooks default to doing nothing.
 */
using UnityEngine;

public abstract class GUIState : MonoBehaviour
{
	public abstract void Setup();
	public abstract void Cleanup();
	
	#region [LCYCLE]
	public virtual void Enter()
	{
	}
	
	public virtual void OnUpdate()
	{
	}
	
	public virtual void OnLateUpdate()
	{
	}
	
	public abstract void Draw();
	#endregion
}
