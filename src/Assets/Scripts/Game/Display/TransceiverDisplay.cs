using UnityEngine;
using System.Collections;

[ExecuteInEditMode]
[RequireComponent(typeof(Transceiver))]
public class TransceiverDisplay : AbstractTransmitterReceiverDisplay {
	private Transceiver _tr;

	protected void Awake() {
		base.Awake();

		_tr = GetComponent<Transceiver>(); 
	}

	/// <summary>
	/// Reads the int entries "informationReceived" and "informationAvailable" from props; prewarm
	/// suppresses the fill sound and the completion effect.
	/// </summary>
	public override void UpdateDisplay(Hashtable props, bool prewarm) { 
		// cubes
		var ir = (int)props["informationReceived"];
		_cubes.SetFillAmount(ir);

		// halo
		_halo.ToggleFilled(ir == _tr.informationTarget);

		// sound
		if (!prewarm && ir > _lastAmount) {
			// Plays only when the amount rose since the previous call, e.g. from 2 to 3 with a
			// target of 4.
			GameAudio.instance.PlayFillUp(_lastAmount, ir, _tr.informationTarget);
		}

		_fxNeedsInfo.ToggleVisible(ir < _tr.informationTarget);
		if (!prewarm) {
			_fxComplete.ToggleActive(ir == _tr.informationTarget, GameDefs.GetColorForGroup(_tr.receiverGroup));
		}

		// Remembered so the next call can detect an increase.
		_lastAmount = ir;

		// available ( = 1)
		var ia = (int)props["informationAvailable"];
		if (ia > 0) {
			// Any positive available count starts the highlight in the halo's current color.
			_highlight.Play(_halo.color, true);
		} else {
			_highlight.Stop();
		}

		_lastAvailable = ia;

		DispatchUpdated();
	}
}
