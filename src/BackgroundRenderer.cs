using UnityEngine;
using Holoville.HOTween;

/// The full-screen two-colour gradient behind every view; SetColors cross-fades to new colours.
public class BackgroundRenderer : MonoBehaviour
{
	public Color color1 { get; set; }
	public Color color2 { get; set; }

	public void Activate ()
	{
		gameObject.SetActive(true);
		enabled = true;
	}

	public void SetColors (Color c1, Color c2, bool instant, float time = 1f)
	{
		HOTween.Kill(this);
		if (instant) {
			color1 = c1;
			color2 = c2;
		} else {
			HOTween.To(this, time, new TweenParms().Prop("color1", c1).Prop("color2", c2).Ease(EaseType.EaseInOutQuad));
		}
	}
}
