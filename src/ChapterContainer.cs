/*
 * Chapter data fields added to the ones RectContainer already holds.
 */
using UnityEngine;

public class ChapterContainer : RectContainer
{
	public string description;
	public bool hidden;
	public bool isTutorial;
}
