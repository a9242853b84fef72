/*
 * Colours every child sprite and text of a button from one tint and one alpha, and either can be
 * set directly or tweened. ToggleActive switches the tint between white and dark grey.
 */
using UnityEngine;
using Holoville.HOTween;

/// A tk2dButton that can be switched between active and inactive (tabs, toggles) and faded as a whole.
public class ComponentButton : tk2dButton
{
	public static Color kColorDown = new Color(0.6f, 0.6f, 0.6f, 1f);
	public static Color kColorInactive = new Color(0.4f, 0.4f, 0.4f, 1f);

	private tk2dBaseSprite[] _sprites;
	private tk2dTextMesh[] _texts;
	private float _alpha = 1f;
	private Color _tint = Color.white;

	public float buttonAlpha {
		get { return _alpha; }
		set {
			_alpha = value;
			UpdateColors();
		}
	}

	public Color buttonTint {
		get { return _tint; }
		set {
			_tint = value;
			UpdateColors();
		}
	}

	public void Setup ()
	{
		_sprites = GetComponentsInChildren<tk2dBaseSprite>();
		_texts = GetComponentsInChildren<tk2dTextMesh>();
	}

	public void ToggleActive (bool active, bool animate)
	{
		Color tint = active ? Color.white : kColorInactive;
		// Kills every tween on this button, alpha fades included, so one still running cannot
		// overwrite the new tint.
		HOTween.Kill(this);
		if (animate) {
			HOTween.To(this, 0.3f, new TweenParms().Prop("buttonTint", tint).Ease(EaseType.EaseOutQuad));
		} else {
			buttonTint = tint;
		}
	}

	private void UpdateColors ()
	{
		// Children are cached on first use; ones added later are missed until Setup runs again.
		if (_sprites == null) {
			Setup();
		}
		Color c = _tint;
		// The alpha replaces the tint's own: the inactive tint with alpha 0.5 gives (0.4, 0.4,
		// 0.4, 0.5).
		c.a = _alpha;
		foreach (tk2dBaseSprite sprite in _sprites) {
			sprite.color = c;
		}
		foreach (tk2dTextMesh text in _texts) {
			text.color = c;
			text.Commit();
		}
	}
}
