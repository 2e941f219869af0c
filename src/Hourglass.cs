/*
 * Each frame, even in edit mode, widens the fill's anchors symmetrically around center by value.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Hourglass : MonoBehaviour
{
	[Range(0f, 1f)]
	public float value;

	public RectTransform fill;

	void Start()
	{
	}

	void Update()
	{
		// Example: value 0.6 spans anchors 0.2 to 0.8; value 1 fills the parent width.
		fill.anchorMin = new Vector2(0.5f - value / 2, 0f);
		fill.anchorMax = new Vector2(value / 2 + 0.5f, 1f);
	}
}
