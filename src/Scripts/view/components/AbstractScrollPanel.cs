using UnityEngine;

/// A panel of the scrolling level map: ViewLevelSelect lays the panels out side by side by their width and spacing.
public abstract class AbstractScrollPanel : MonoBehaviour
{
	public float width;
	public float spacing;
}
