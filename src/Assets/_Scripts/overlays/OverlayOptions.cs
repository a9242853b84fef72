/*
 * Options panel that toggles music and FX through AudioController, opens Help, and clears saved
 * progress. Clearing goes through a confirmation container that slides in from kHiddenY above
 * while the main container slides the same distance below. Accepting resets player and analytics
 * data, closes, and after 0.2 s requests the Startup location. Once Help has been opened from
 * here, hiding skips the page-tracking call.
 */
using UnityEngine;
using Holoville.HOTween;

public class OverlayOptions : AbstractTransmissionOverlay {

	public const string OVERLAY = "Options";

	/// <summary>
	/// Vertical offset used by both containers: confirmation rests at +300 when hidden, and main
	/// moves to -300 while the confirmation shows.
	/// </summary>
	public const float kHiddenY = 300f;

	private tk2dButton _buttonClose;
	private tk2dButton _buttonClear;
	private ComponentButton _buttonFX;
	private ComponentButton _buttonMusic;
	private tk2dButton _buttonHelp;

	private tk2dButton _buttonAccept;
	private tk2dButton _buttonCancel;

	private tk2dTextMesh _textWarning;

	private Transform _containerMain;
	private Transform _containerConfirm;

	private bool _showingHelp;
	
	public OverlayOptions () : base(OVERLAY) {
		
	}
	
	protected override void OnCreate() {
		_containerMain = transform.FindChild("ContainerMain");
		_containerConfirm = transform.FindChild("ContainerConfirmation");

		_textWarning = _containerConfirm.FindChild("TextWarning").GetComponent<tk2dTextMesh>();

		_buttonClose = transform.FindChild("ButtonClose").GetComponent<tk2dButton>();
		_buttonClear = _containerMain.FindChild("ButtonClear").GetComponent<tk2dButton>();
		_buttonFX = _containerMain.FindChild("ButtonFX").GetComponent<ComponentButton>();
		_buttonMusic = _containerMain.FindChild("ButtonMusic").GetComponent<ComponentButton>();
		_buttonHelp = _containerMain.FindChild("ButtonHelp").GetComponent<tk2dButton>();

		_buttonAccept = _containerConfirm.FindChild("ButtonAccept").GetComponent<tk2dButton>();
		_buttonCancel = _containerConfirm.FindChild("ButtonCancel").GetComponent<tk2dButton>();
		
		_buttonClose.ButtonPressedEvent += HandleClose;
		_buttonClear.ButtonPressedEvent += HandleClear;
		_buttonFX.ButtonPressedEvent += HandleFX;
		_buttonMusic.ButtonPressedEvent += HandleMusic;
		_buttonHelp.ButtonPressedEvent += HandleHelp;

		_buttonAccept.ButtonPressedEvent += HandleAccept;
		_buttonCancel.ButtonPressedEvent += HandleCancel;

		// The confirmation starts above and inactive; HandleClear activates it before tweening it
		// in.
		_containerConfirm.transform.localPosition = new Vector3(0, kHiddenY, 0);
		_containerConfirm.gameObject.SetActive(false);

		base.OnCreate();
	}

	protected override void OnShowStart (object data) {
		AnalyticsController.TrackPage(OVERLAY);

		// The warning copy is refreshed on each show; Commit makes the text mesh apply the new
		// text.
		_textWarning.text = CopyController.GetCopy("ClearWarning");
		_textWarning.Commit();
		
		// The toggles reflect the current audio settings each time the panel opens.
		_buttonMusic.ToggleActive(AudioController.IsMusicEnabled, false);
		_buttonFX.ToggleActive(AudioController.IsFXEnabled, false);

		base.OnShowStart(data);
	}

	protected override void OnHideStart () {
		if(!_showingHelp) {
			AnalyticsController.TrackPage(_controller.currentLocation.viewName);
		}

		base.OnHideStart();
	}

	/// <summary>
	/// Null data makes the Help overlay resume its last saved group and page.
	/// </summary>
	void HandleHelp (tk2dButton source) {
		if(!IsShowing || IsHiding) {
			return;
		}

		_showingHelp = true;
		_controller.RequestOverlayOpen("Help", null, this);
	}

	void HandleMusic (tk2dButton source) {
		if(!IsShowing || IsHiding) {
			return;
		}

		// Flips the setting, then syncs the button to the new value.
		AudioController.IsMusicEnabled = !AudioController.IsMusicEnabled;
		_buttonMusic.ToggleActive(AudioController.IsMusicEnabled, false);
	}
	
	void HandleFX (tk2dButton source) {
		if(!IsShowing || IsHiding) {
			return;
		}

		AudioController.IsFXEnabled = !AudioController.IsFXEnabled;
		_buttonFX.ToggleActive(AudioController.IsFXEnabled, false);
	}

	void HandleClear (tk2dButton source) {
		if(!IsShowing || IsHiding) {
			return;
		}
		
		// Open Confirm
		_containerConfirm.gameObject.SetActive(true);
		
		// Running tweens on both containers are killed first, so quick Clear/Cancel presses don't
		// leave competing tweens.
		HOTween.Kill(_containerMain);
		HOTween.Kill(_containerConfirm);
		HOTween.To(_containerConfirm, 0.3f, new TweenParms().Prop("localPosition",  new Vector3(0, 0, 0)).Ease(EaseType.EaseInOutQuad));
		HOTween.To(_containerMain, 0.3f, new TweenParms().Prop("localPosition", new Vector3(0, -kHiddenY, 0)).Ease(EaseType.EaseInOutQuad));
	}

	void HandleClose (tk2dButton source) {
		if(!IsShowing || IsHiding) {
			return;
		}

		close();
	}

	/// <summary>
	/// Reverses HandleClear; the confirmation stays active, just moved off-screen.
	/// </summary>
	void HandleCancel (tk2dButton source) {
		if(!IsShowing || IsHiding) {
			return;
		}

		HOTween.Kill(_containerMain);
		HOTween.Kill(_containerConfirm);
		HOTween.To(_containerConfirm, 0.3f, new TweenParms().Prop("localPosition",  new Vector3(0, kHiddenY, 0)).Ease(EaseType.EaseInOutQuad));
		HOTween.To(_containerMain, 0.3f, new TweenParms().Prop("localPosition", new Vector3(0, 0, 0)).Ease(EaseType.EaseInOutQuad));
	}
	
	/// <summary>
	/// The event is tracked before analytics is reset. Player data is reset and then saved so the
	/// cleared state persists.
	/// </summary>
	void HandleAccept (tk2dButton source) {
		if(!IsShowing || IsHiding) {
			return;
		}

		// Delete save
		AnalyticsController.TrackButtonEvent("ClearData");
		PlayerController.Reset();
		PlayerController.Save();
		AnalyticsController.Reset();

		// The location change is scheduled for 0.2 s later; the overlay closes now.
		Invoke("FinishClear", 0.2f);

		close();
	}

	void FinishClear () {
		Debug.Log("Clear");
		_controller.RequestLocation("Startup");
	}
}
