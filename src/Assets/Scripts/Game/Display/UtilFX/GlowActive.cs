/*
 * Fades a tk2d sprite glow in and out with HOTween and sizes it to the halo radius. Setup must run
 * first: it finds the sprite, makes it transparent and hides the renderer. ToggleActive shows the
 * sprite and fades it to alpha 1 over 0.8 s, or fades it to 0 over 0.3 s and hides the renderer
 * when that fade completes.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

[ExecuteInEditMode]
public class GlowActive : MonoBehaviour {
	private bool _active;
	private tk2dSprite _sprite;
	private GameDisplay _display;

	public void Setup(GameDisplay display) {
		_display = display;
		_active = false;
		_sprite = GetComponent<tk2dSprite>();
		_sprite.color = _sprite.color.SetAlpha(0);
		renderer.enabled = false;
		UpdatePosition();
	}

	public void SetColor(Color color) {
		// The whole colour, alpha included, is replaced.
		_sprite.color = color;
	}

	public void ToggleActive(bool active) {
		if (active == _active) { return; }
		// A pending fade is stopped so it does not run against the new one.
		HOTween.Kill(_sprite);

		if (active) {
			HOTween.To(_sprite, 0.8f,
				new TweenParms()
					.Prop("color", _sprite.color.SetAlpha(1))
					.Ease(EaseType.EaseOutQuad)
				);
			renderer.enabled = true;
			_active = true;
		} else {
			HOTween.To(_sprite, 0.3f,
				new TweenParms()
					.Prop("color", _sprite.color.SetAlpha(0))
					.Ease(EaseType.EaseInOutQuad)
					.OnComplete(HandleTweenComplete)
				);
			// The renderer stays enabled until HandleTweenComplete runs at the end of the fade.
			_active = false;
		}
	}

	public void UpdatePosition() {
		var scale = _display.GetGUILength(GameDefs.kHaloRadiusW, true) / GameDefs.kHaloPixelForScale;
		_sprite.transform.localScale = Vector3.one * scale;
	}

	private void HandleTweenComplete() {
		renderer.enabled = false;
	}
}
