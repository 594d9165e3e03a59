/*
 * Replaces every "$USER" in a text with the current user name from UserManager, returning empty
 * for null or empty input.
 */
using UnityEngine;

public class Localization {
	
	public static string GetText(string templateText)
	{
		if (templateText == null)
			return string.Empty;
		if (templateText == string.Empty)
			return string.Empty;
		
		string username = UserManager.instance.username;

		templateText = templateText.Replace("$USER", username);
		
		return templateText;
	}
}
