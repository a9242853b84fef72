/*
 * Displays a swapper transmitter, adding a ConvertMeter and animated group colours to the
 * inherited transmitter/receiver display. While no group is set, groupColor and groupColor2 yoyo
 * endlessly between the two swap groups' colours. An approaching signal tweens them to show its
 * group turning into the other one. After EventSwapped they settle on the transmitter and receiver
 * colours. HOTween animates both properties by name, and their setters push each value to the
 * halo, cubes and needs-info effect.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

[ExecuteInEditMode]
[RequireComponent(typeof(SwapperTransmitter))]
public class SwapperTransmitterDisplay : AbstractTransmitterReceiverDisplay {
	private SwapperTransmitter _swapper;
	protected ConvertMeter _convert;
	/// <summary>
	/// This is the group-set state last applied by UpdateColours.
	/// </summary>
	private bool _groupSet;
	/// <summary>
	/// Makes the meter particles play once per set; it is cleared when the group becomes unset.
	/// </summary>
	private bool _setAnim;
	private Color _groupColor;
	private Color _groupColor2;
	private Tweener _colorTween;
	private Tweener _colorTween2;

	/// <summary>
	/// HOTween refers to this property by the string "groupColor", so renaming it breaks the
	/// tweens.
	/// </summary>
	public Color groupColor {
		get {
			return _groupColor;
		}
		set {
			_groupColor = value;
			_halo.color = _groupColor;
		}
	}

	public Color groupColor2 {
		get {
			return _groupColor2;
		}
		set {
			_groupColor2 = value;
			// The cube outline follows this colour only while the cubes are empty.
			if (_lastAmount == 0) {
				_cubes.colorOutline = _groupColor2;
				_cubes.UpdateOutlineColors();
			}
			_fxNeedsInfo.color = _groupColor2;
		}
	}

	protected void Awake() {
		base.Awake();
		
		_groupSet = false;
		
		_swapper = GetComponent<SwapperTransmitter>();
		_swapper.EventSwapped += HandleEventSwapped;
	}

	protected void OnDestroy() {
		base.OnDestroy();
		_swapper.EventSwapped -= HandleEventSwapped;
	}

	public override void ToggleSignalNear(bool isNear, ITransmitter transmitter) {
		// The incoming group is g1 and g2 is the other swap group: swapGroup1 maps to swapGroup2,
		// and any other group maps to swapGroup1.
		if (isNear && !_groupSet) {
			var g1 = transmitter.transmitterGroup;
			var g2 = g1 == _swapper.swapGroup1 ? _swapper.swapGroup2 : _swapper.swapGroup1;

			_convert.Setup(g1, g2, true);
			_glowActive.SetColor(GameDefs.GetColorForGroup(g1));

			// Running tweens, including the endless yoyos, are killed so two tweens never drive
			// the same property.
			if (_colorTween != null) { HOTween.Kill(_colorTween); }
			if (_colorTween2 != null) { HOTween.Kill(_colorTween2); }

			// anim to other color
			_colorTween = HOTween.To(this, 0.2f,
				new TweenParms()
					.Prop("groupColor", GameDefs.GetColorForGroup(g2))
					.Ease(EaseType.EaseOutQuad));
			_colorTween2 = HOTween.To(this, 0.2f,
				new TweenParms()
					.Prop("groupColor2", GameDefs.GetColorForGroup(g1))
					.Ease(EaseType.EaseOutQuad));

		} else if (!_groupSet) {
            _convert.Setup(_swapper.swapGroup1, _swapper.swapGroup2, false);
			// When the signal leaves without a set group, the change is forced so the yoyo
			// restarts even though _groupSet is unchanged.
			UpdateColours(false, true);
		}

		base.ToggleSignalNear(isNear, transmitter);
	}

	public override void UpdatePosition(bool resized) {
		base.UpdatePosition(resized);
		var pos = gameDisplay.GetGUIPosition(transform.position, true);

		if (_convert != null) {
			// The meter sits one halo radius below the centre, scaled by offset/40 clamped to
			// 0.5..1; for example an offset of 30 gives 0.75.
			var angle = -90 * Mathf.Deg2Rad;
			var offset = gameDisplay.GetGUILength(GameDefs.kHaloRadiusW, true);
			var scale = Mathf.Clamp(offset / 40, 0.5f, 1);
			var pos2 = new Vector3(Mathf.Cos(angle) * offset, Mathf.Sin(angle) * offset, 0);

			_convert.transform.position = (pos + pos2).SetZ(-10);
			_convert.transform.localScale = Vector3.one * scale;
		}
	}

	public override void UpdateDisplay(Hashtable props, bool prewarm) { 
		// cubes
		var ir = (int)props["informationReceived"];
		_cubes.SetFillAmount(ir);

		// halo
		_halo.ToggleFilled(ir == _swapper.informationTarget);

		// sound
		if (!prewarm && ir > _lastAmount) {
			GameAudio.instance.PlayFillUp(_lastAmount, ir, _swapper.informationTarget);
		}

		_fxNeedsInfo.ToggleVisible(ir < _swapper.informationTarget);
		if (!prewarm) {
			_fxComplete.ToggleActive(ir == _swapper.informationTarget, GameDefs.GetColorForGroup(_swapper.receiverGroup));
		}

		_lastAmount = ir;

		// available ( = 1)
		var ia = (int)props["informationAvailable"];
		if (ia > 0) {
			_highlight.Play(_halo.color, true);
		} else {
			_highlight.Stop();
		}

		_lastAvailable = ia;

		if (_groupSet && !_setAnim) {
			// Once the group is set, the particles play a single time, with their direction chosen
			// by whether the receiver is swapGroup1.
			_convert.PlayParticles(_swapper.receiverGroup == _swapper.swapGroup1);
			_setAnim = true;
		}

		DispatchUpdated();
	}

	private void HandleEventSwapped(SwapperTransmitter sender) {
		UpdateColours(_swapper.IsGroupSet);
	}

	public override void SetupDisplay(GameDisplay display) {
		base.SetupDisplay(display);

		if (_convert == null) {
			_convert = GetResource<ConvertMeter>("Prefabs/Game/Display/PrefabConvertMeter");
			_convert.transform.parent = transform;
		}
		
		_convert.Setup(_swapper.swapGroup1, _swapper.swapGroup2, false);
		UpdateColours(_swapper.IsGroupSet, true);
		UpdatePosition(false);
	}

	private void UpdateColours(bool IsSet, bool force = false) {
		// An unchanged state is skipped unless force is true.
		if (IsSet == _groupSet && !force) {
			return;
		} else {
			_groupSet = IsSet;
		}

		if (_colorTween != null) { HOTween.Kill(_colorTween); }
		if (_colorTween2 != null) { HOTween.Kill(_colorTween2); }

		if (!_groupSet) {
			_convert.Setup(_swapper.swapGroup1, _swapper.swapGroup2, false);
			var col1 = GameDefs.GetColorForGroup(_swapper.swapGroup1);
			var col2 = GameDefs.GetColorForGroup(_swapper.swapGroup2);
			groupColor = col1;
			groupColor2 = col2;
			_setAnim = false;
			// The two tweens start on opposite colours and loop with Yoyo every 0.8 s, so the
			// colours keep trading places.
			_colorTween = HOTween.To(this, 0.8f, 
				new TweenParms()
					.Prop("groupColor", col2)
					.Ease(EaseType.EaseInOutQuad)
					.Loops(-1, LoopType.Yoyo));
			_colorTween2 = HOTween.To(this, 0.8f,
				new TweenParms()
					.Prop("groupColor2", col1)
					.Ease(EaseType.EaseInOutQuad)
					.Loops(-1, LoopType.Yoyo));
		} else {
			// With the group set, the meter shows receiver to transmitter and the cubes fill with
			// the receiver's dark colour.
			_convert.Setup(_swapper.receiverGroup, _swapper.transmitterGroup, true);
			_cubes.colorFill = GameDefs.GetDarkColorForGroup(_swapper.receiverGroup);
			_colorTween = HOTween.To(this, 0.2f, 
				new TweenParms()
					.Prop("groupColor", GameDefs.GetColorForGroup(_swapper.transmitterGroup))
					.Ease(EaseType.EaseOutQuad));
			_colorTween2 = HOTween.To(this, 0.2f,
				new TweenParms()
					.Prop("groupColor2", GameDefs.GetColorForGroup(_swapper.receiverGroup))
					.Ease(EaseType.EaseOutQuad));
		}
	}
}
