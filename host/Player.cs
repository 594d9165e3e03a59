// Plays a player's part on the engine stand-in: frames, mouse, keys, and what a web page sends.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using StandIn;
using UnityEngine;

public sealed class Player
{
	/// <summary>
	/// The screen size is set before scenes are registered and loaded. A mission scene that the
	/// save data does not open falls back to "Main".
	/// </summary>
	public static Player Boot(string scene)
	{
		Engine.SetScreen(960, 640);
		Scenes.Register();
		if (!Scenes.OpenToStart(scene))
		{
			Debug.Log("\"" + scene + "\" is not open to the player (locked or not bought): starting \"Main\" instead.");
			scene = "Main";
		}
		Engine.Load(scene);
		return new Player();
	}

	/// <summary>
	/// Each Engine.Frame call runs one frame, so Frames(0) runs none.
	/// </summary>
	public void Frames(int n) { for (int i = 0; i < n; i++) Engine.Frame(); }

	/// <summary>
	/// Down and Up each set the mouse state and then run one frame, so Click spans two frames.
	/// </summary>
	public void Down(float x, float y, int button = 0) { Engine.Mouse(x, y, true, button); Engine.Frame(); }
	/// <summary>
	/// Move reports the pointer at the new spot with button 0 held, as a drag would.
	/// </summary>
	public void Move(float x, float y) { Down(x, y); }
	public void Up(float x, float y, int button = 0) { Engine.Mouse(x, y, false, button); Engine.Frame(); }
	public void Click(float x, float y, int button = 0) { Down(x, y, button); Up(x, y, button); }

	/// <summary>
	/// The release is set after the frame but no frame follows, so the engine sees it at the next
	/// frame the caller runs.
	/// </summary>
	public void Key(string key)
	{
		Engine.Key(key, true);
		Engine.Frame();
		Engine.Key(key, false);
	}

	/// <summary>Clicks the centre of the control drawn last frame whose text, or else style, is the given one (the topmost visible one).</summary>
	public void Press(string text)
	{
		// Newlines in drawn text count as spaces, so "Start\nGame" matches "Start Game". Style
		// names are tried only when no text matches.
		Drawn[] named = Engine.Drawn.Where(d => d.Text.Replace("\n", " ") == text).ToArray();
		if (named.Length == 0) named = Engine.Drawn.Where(d => d.Style == text).ToArray();
		// Prefers the last match that is visible (alpha above 0), and otherwise takes the last
		// match at all.
		Drawn control = named.LastOrDefault(d => d.Alpha > 0) ?? named.LastOrDefault();
		if (control == null) throw new ArgumentException("Nothing drawn is called '" + text + "'");
		Vector2 c = control.Rect.center;
		Click(c.x, c.y);
	}

	public void Send(string objectName, string method, string argument)
	{
		GameObject target = GameObject.Find(objectName);
		if (target == null) throw new ArgumentException("No object named '" + objectName + "'");
		Engine.SendMessage(target, method, argument);
	}

	public void Command(string line)
	{
		// Words are split on spaces with empty entries dropped. f parses with the invariant
		// culture, so "1.5" reads the same under every locale.
		string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		Func<int, float> f = i => float.Parse(w[i], CultureInfo.InvariantCulture);
		switch (w[0])
		{
			case "frames": Frames(int.Parse(w[1])); break;
			// "click 10 20 right" uses button 1; any other fourth word, or none, uses button 0.
			case "click": Click(f(1), f(2), w.Length > 3 && w[3] == "right" ? 1 : 0); break;
			case "down": Down(f(1), f(2)); break;
			case "move": Move(f(1), f(2)); break;
			case "up": Up(f(1), f(2)); break;
			case "key": Key(w[1]); break;
			// Substring(6) skips "press " and keeps the rest of the trimmed line, inner spaces
			// included.
			case "press": Press(line.Trim().Substring(6)); break;
			case "show": foreach (Drawn d in Engine.Drawn) Console.WriteLine(d); break;
			case "send":
				// The object name may be quoted so it can contain spaces. The next word is the
				// method and the rest is the argument, possibly empty. For example, send "Game
				// State" Load x targets "Game State" with method Load and argument x.
				Match match = Regex.Match(line.Trim(), "^send +(?:\"([^\"]*)\"|(\\S+)) +(\\S+) ?(.*)$");
				Send(match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value, match.Groups[3].Value, match.Groups[4].Value);
				break;
			default: throw new ArgumentException("Unknown command '" + w[0] + "'");
		}
	}
}
