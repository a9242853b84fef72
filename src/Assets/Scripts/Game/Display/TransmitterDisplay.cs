/*
 * Displays a plain transmitter with halo, highlight, active and information glows, completion
 * particles and a sprite glow. SetupDisplay colours all of these with the transmitter's group and
 * places them. UpdateDisplay drives the highlight and active glow from informationAvailable.
 * ToggleAvailable fades the sprite glow between full and 0.4 alpha. Activation events play press
 * and release animations on the AnimTarget child.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

[ExecuteInEditMode]
[RequireComponent(typeof(Transmitter))]
public class TransmitterDisplay : AbstractElementDisplay {
	private HaloDisplay _halo;
	private Highlight _highlight;
	private GlowActive _glowActive;
	private GlowInformation _glowInformation;
	private ParticlesComplete _fxComplete;

	private Transform _animTarget;
	private tk2dSprite _spriteGlow;
	private Transmitter _transmitter;
	/// <summary>
	/// Holds the last informationAvailable value, which ToggleAvailable reads to light the active
	/// glow only when information remains.
	/// </summary>
	private int _lastAmount;
	/// <summary>
	/// Holds the last applied availability, so the sprite glow tween runs only on a change.
	/// </summary>
	private bool _available;

	protected void Awake() {
		_lastAmount = 0;

		_transmitter = GetComponent<Transmitter>();
		_transmitter.EventActivated += HandleActivated;

		_animTarget = transform.FindChild("AnimTarget");

		_highlight = GetResource<Highlight>("Prefabs/Game/Display/PrefabHighlight");
		_highlight.transform.parent = transform;
		_highlight.transform.localPosition = new Vector3(0, 0, 0);

		_halo = GetResource<HaloDisplay>("Prefabs/Game/Display/PrefabHalo");
		_halo.transform.parent = transform;
		_halo.transform.localPosition = Vector3.zero;

		_glowActive = GetResource<GlowActive>("Prefabs/Game/Display/PrefabFXActiveGlow");
		_glowActive.transform.parent = transform;
		_glowActive.transform.localPosition = Vector3.zero;
		
		_glowInformation = GetResource<GlowInformation>("Prefabs/Game/Display/PrefabFXInfoGlow");
		_glowInformation.transform.parent = transform;
		_glowInformation.transform.localPosition = Vector3.zero;

		_fxComplete = GetResource<ParticlesComplete>("Prefabs/Game/Display/PrefabFXCompleteSphere");
		_fxComplete.transform.parent = transform;

		_spriteGlow = transform.FindChild("SpriteGlow").GetComponent<tk2dSprite>();
	}

	public override void PlayComplete() {
		_fxComplete.Play(GameDefs.GetColorForGroup(_transmitter.transmitterGroup));
	}

	public override void Shake() {
		_animTarget.animation.CrossFade("AnimShake", 0.1f);
	}

	public override void ToggleAvailable(bool on, bool available, int index) {
		_halo.ToggleAvailable(available);
		_glowActive.ToggleActive(available && _lastAmount > 0);

		// sprite glow
		if (_available == available) { return; }
		// Any running fade on the sprite stops before a new one starts.
		HOTween.Kill(_spriteGlow);
		_available = available;
		if (_available) {
			HOTween.To(_spriteGlow, 0.3f,
				new TweenParms().Prop("color", _spriteGlow.color.SetAlpha(1))
				.Ease(EaseType.EaseOutQuad));
		} else {
			HOTween.To(_spriteGlow, 0.3f,
				new TweenParms().Prop("color", _spriteGlow.color.SetAlpha(0.4f))	
				.Ease(EaseType.EaseInQuad));
		}
	}

	public override void UpdatePosition(bool resized = false) {
		var pos = gameDisplay.GetGUIPosition(transform.position, true);
		var worldPos = gameDisplay.GetGUIPosition(transform.position, false);
		// Sprites use the snapped position; the particles use worldPos instead.
		pos = UtilsGeneric.SnapToPixel(pos);

		if (_glowActive != null && _display != null) {
			_glowActive.transform.position = pos;
		}
		
		if (_glowInformation != null) {
			// The z values keep the information glow (-6) in front of the sprite glow (-3).
			_glowInformation.transform.position = pos.SetZ(-6);
		}

		if (_spriteGlow != null) {
			_spriteGlow.transform.position = pos.SetZ(-3);
		}

		if (_fxComplete != null) {
			_fxComplete.transform.position = worldPos;
		}

		if (_spriteGlow != null) {
			// Sprite scale is the halo radius length divided by kHaloPixelForScale, so a length
			// equal to that constant gives scale 1.
			var scale = gameDisplay.GetGUILength(GameDefs.kHaloRadiusW, true) / GameDefs.kHaloPixelForScale;
			_spriteGlow.scale = Vector3.one * scale;
		}

		if (resized) {
			_halo.Rebuild(false);
			_glowActive.UpdatePosition();
			_glowInformation.UpdatePosition();
		}
	}

	protected void OnDestroy() {
		_transmitter.EventActivated -= HandleActivated;
	}

	public override void UpdateDisplay(Hashtable props, bool prewarm) { 
		var ia = (int)props["informationAvailable"];
		if (ia > 0) {
			_highlight.Play(_halo.color, true);
			_glowActive.ToggleActive(true);
		} else {
			_highlight.Stop();
			_glowActive.ToggleActive(false);
		}

		_lastAmount = ia;
	}

	public override void SetupDisplay(GameDisplay display) {
		base.SetupDisplay(display);

		var col = GameDefs.GetColorForGroup(_transmitter.transmitterGroup);
		_halo.Setup(_animTarget, col, _display, false);
		_highlight.Setup(_display);
		_glowInformation.Setup(_display, true);
		_glowActive.Setup(_display);
		_fxComplete.Setup(_display);
		// This is seeded from the model, so ToggleAvailable works correctly before the first
		// UpdateDisplay.
		_lastAmount = _transmitter.informationAvailable;
		
		if (_transmitter.informationAvailable > 0) {
			_highlight.Play(_halo.color, true, 1);
			_glowActive.ToggleActive(true);
		}

		_glowInformation.ToggleActive(true);

		_spriteGlow.color = col;
		_glowActive.SetColor(col);
		UpdatePosition(false);
	}

	private void HandleActivated(ITransmitter sender) {
		if (_transmitter.activated) {
			_animTarget.animation.CrossFade("AnimComponentMouseDown", 0.2f);
		} else {
			_animTarget.animation.CrossFade("AnimComponentMouseUp", 0.2f);
		}
	}
}
