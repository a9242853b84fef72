/*
 * Drives the settings overlay: five buttons are wired to handlers that unlock levels or flip the
 * two static analytics tracking flags. The flag buttons are re-tinted so they always show the
 * current setting. Every handler first checks the view's show state, so presses made while the
 * overlay is still animating in, or after it has begun hiding, do nothing.
 */
using UnityEngine;

public class OverlaySettings : AbstractTransmissionOverlay {

	public const string OVERLAY = "Settings";

	private tk2dButton _buttonClose;
	private tk2dButton _buttonUnlockAll;
	private tk2dButton _buttonUnlockCell;
	private ComponentButton _buttonSessions;
	private ComponentButton _buttonAnalytics;

	public OverlaySettings () : base(OVERLAY) {

	}

	protected override void OnCreate() {
		// FindChild returns null for a missing child, so each named button must exist in the
		// prefab or OnCreate throws.
		_buttonClose = transform.FindChild("ButtonClose").GetComponent<tk2dButton>();
		_buttonUnlockAll = transform.FindChild("ButtonUnlockAll").GetComponent<tk2dButton>();
		_buttonUnlockCell = transform.FindChild("ButtonUnlockCell").GetComponent<tk2dButton>();
		_buttonSessions = transform.FindChild("ButtonSessions").GetComponent<ComponentButton>();
		_buttonAnalytics = transform.FindChild("ButtonAnalytics").GetComponent<ComponentButton>();

		_buttonClose.ButtonPressedEvent += HandleClose;
		_buttonUnlockAll.ButtonPressedEvent += HandleUnlockAll;
		_buttonUnlockCell.ButtonPressedEvent += HandleUnlockCell;
		_buttonSessions.ButtonPressedEvent += HandleSessions;
		_buttonAnalytics.ButtonPressedEvent += HandleAnalytics;

		base.OnCreate();
	}

	protected override void OnShowStart (object data) {
		// The tints are set from the static flags each time the overlay opens, without animation,
		// so it appears already showing the current state.
		_buttonSessions.ToggleActive(AnalyticsController.sessionTrackingEnabled, false);
		_buttonAnalytics.ToggleActive(AnalyticsController.analyticsTrackingEnabled, false);

		base.OnShowStart(data);
	}

	void HandleUnlockAll (tk2dButton source) {
		if(!IsShowing || IsHiding) {
			return;
		}

		PlayerController.UnlockAll();
	}

	void HandleUnlockCell (tk2dButton source) {
		if(!IsShowing || IsHiding) {
			return;
		}

		PlayerController.UnlockCell();
	}

	void HandleSessions (tk2dButton source) {
		if(!IsShowing || IsHiding) {
			return;
		}

		// Flips the flag first, then re-tints from its new value, so the button and the setting
		// cannot disagree.
		AnalyticsController.sessionTrackingEnabled = !AnalyticsController.sessionTrackingEnabled;
		_buttonSessions.ToggleActive(AnalyticsController.sessionTrackingEnabled, false);
	}

	void HandleAnalytics (tk2dButton source) {
		if(!IsShowing || IsHiding) {
			return;
		}

		AnalyticsController.analyticsTrackingEnabled = !AnalyticsController.analyticsTrackingEnabled;
		_buttonAnalytics.ToggleActive(AnalyticsController.analyticsTrackingEnabled, false);
	}

	void HandleClose (tk2dButton source) {
		if(!IsShowing || IsHiding) {
			return;
		}

		close();
	}
}
