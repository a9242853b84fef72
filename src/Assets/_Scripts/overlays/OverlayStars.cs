/*
 * Shows a star counter in the upper-right corner as "held/total". The stars property rewrites the
 * text on every set, which lets HOTween count it up by tweening that property. UnlockStars flies a
 * copy of the star sprite to a point and destroys it on arrival.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

/// The "Stars" overlay: the player's stars against the total. Opened with a ResultsVO it starts from the stars
/// held before the level, and SetStars counts up as the results award them.
public class OverlayStars : AbstractOverlayView
{
	public const string OVERLAY = "Stars";

	private tk2dTextMesh _textStars;
	private Transform _spriteStar;
	private int _stars;

	public OverlayStars() : base(OVERLAY)
	{
	}

	public int stars {
		get { return _stars; }
		set {
			_stars = value;
			// The format "00" pads to two digits: 7 stars of 45 reads "07/45", while 123 still
			// prints in full. Setting this before OnCreate throws, since _textStars is still null.
			_textStars.text = _stars.ToString("00") + "/" + DataController.GetTotalStars().ToString("00");
			_textStars.Commit();
		}
	}

	protected override void OnCreate()
	{
		base.OnCreate();

		tk2dCameraAnchor anchor = transform.FindChild("Anchor (UpperRight)").GetComponent<tk2dCameraAnchor>();
		anchor.AnchorCamera = Camera.main;
		_textStars = anchor.transform.FindChild("TextStars").GetComponent<tk2dTextMesh>();
		_spriteStar = anchor.transform.FindChild("SpriteStar");
	}

	protected override void OnShowStart(object data)
	{
		ResultsVO result = data as ResultsVO;
		stars = result != null ? result.starsPrevious : PlayerController.GetStars();
		OnShowComplete();
	}

	public void SetStars(int amount, bool animate, float delay)
	{
		if (animate) {
			// Duration is 0.2 s per star of difference: going from 3 to 8 takes 1 s after the
			// delay.
			HOTween.To(this, Mathf.Abs(amount - _stars) * 0.2f, new TweenParms().Prop("stars", amount).Delay(delay));
		} else {
			stars = amount;
		}
	}

	public void UnlockStars(Vector3 worldPosition)
	{
		Transform star = Instantiate(_spriteStar) as Transform;
		star.parent = _spriteStar.parent;
		star.position = _spriteStar.position;
		HOTween.To(star, 0.8f, new TweenParms().Prop("position", worldPosition).Ease(EaseType.EaseInOutQuad).OnComplete(() => Destroy(star.gameObject)));
	}
}
