using UnityEngine;

/// <summary>
/// A menu button that can be drawn, pressed to dive into its screen, or dragged in the editor.
/// </summary>
public class ZoomNode
{
	//--fields
	public Vector2 position = Vector2.zero;
	public string label = "";
	private bool dragging = false;
	private bool canPress = true;
	public Rect rect = default(Rect);
	
	//constructor
	public ZoomNode(string label)
	{
		this.label = label;
	}

	public ZoomNode(string label, bool canPress)
	{
		this.label = label;
		this.canPress = canPress;
	}

	public void Unlock()
	{
		canPress = true;
	}

	public void Lock()
	{
		canPress = false;
	}

	//draw this node
	public virtual void Draw(bool allowInput)
	{
		const float minWidth = 110;
		float minHeight = 30;

		GUIStyle buttonStyle = GUI.skin.GetStyle("button");

		float height = buttonStyle.CalcHeight(new GUIContent(label), minWidth);
		if (height > minHeight)
			minHeight = height;

		Rect buttonRect = new Rect(position.x - minWidth * 0.5f, position.y - minHeight * 0.5f, minWidth, minHeight);
		DrawZoomButton(buttonRect, buttonStyle, allowInput, null);
	}

	//draw a movable button (ie, one that can be draggd in the editor)
	protected void DrawMovableButton(string newLabel, string styleName, bool allowInput, bool allowEdit, RectContainer container)
	{
		// Keeps rect's x and y and sizes it to the upper-cased label, then sets position to its
		// center for the zoom target.
		label = newLabel.ToUpper();
		GUIStyle buttonStyle = GUI.skin.GetStyle(styleName);
		Rect buttonPos = rect;
		Vector2 size = buttonStyle.CalcSize(new GUIContent(label));
		buttonPos.width = size.x;
		buttonPos.height = size.y;
		buttonPos = DrawZoomButton(buttonPos, buttonStyle, allowInput, (allowEdit ? container : null));
		rect.x = buttonPos.x;
		rect.y = buttonPos.y;
		position.x = buttonPos.x + buttonPos.width * 0.5f;
		position.y = buttonPos.y + buttonPos.height * 0.5f;
	}

	//draw and execute a button, with rect r and style style. 
	//editedObject is an object that should be saved (ie, save to the world space editor when dragged)
	protected Rect DrawZoomButton(Rect r, GUIStyle style, bool allowInput, Object editedObject)
	{
		// canPress disables the control while still drawing it; it is reset to true before
		// returning.
		GUI.enabled = canPress;

		if (Application.isEditor && GUIEditing.on && editedObject != null)
		{
			//enable dragging
			if (r.x < 3 && r.y < 3)
			{
				//a new object, give it proper dimensions
				r.x = 240;
				r.y = 100;
				GUIEditing.AddToDirtyList(editedObject);
			}
			
			Vector2 m = Event.current.mousePosition;
			switch (Event.current.type)
			{
			case EventType.mouseDown:
				if (r.Contains(m))
				{
					dragging = true;
					Debug.Log("Dragging on " + label);
					// The event is consumed so other controls don't also react to the press.
					Event.current.Use();
				}
				else
				{
					Debug.Log("Down outside" + label);
					dragging = false;
				}
				break;
			case EventType.mouseUp:
				dragging = false;
				break;
			case EventType.mouseDrag:
				if (dragging)
				{
					Vector2 d = Event.current.delta;
					r = new Rect(r.x + d.x, r.y + d.y, r.width, r.height);
					// Every drag step marks the object for saving; the moved rect is only
					// returned, so the caller must store it.
					GUIEditing.AddToDirtyList(editedObject);
					Event.current.Use();
				}
				break;
			default:
				break;
			}
			
			GUI.Label(r, label, style);
			GUI.enabled = true;
			return r;
		}
		
		if (allowInput)
		{
			if (GUIUtil.Button(r, label, style))
			{
				// The zoom target is set before Execute, which stacks the next screen.
				NodeTree.TransitionDown(position);
				Execute();
			}
		}
		else
		{
			GUI.Label(r, label, style);
		}

		GUI.enabled = true;

		return r;
	}
	
	//overridable function
	public virtual void Execute()
	{
		GUIUtil.PlayGenericButton();
		Debug.Log("Pressed " + label);
	}
}
