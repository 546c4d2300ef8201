/*
 * Serializable rectangle given by start and end X and Y coordinates.
 */
using System;
using UnityEngine;

[Serializable]
public class LayoutSetting
{
	public float startX;
	public float startY;
	public float endX;
	public float endY;
}
