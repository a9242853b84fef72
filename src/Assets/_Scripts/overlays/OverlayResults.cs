/*
 * Shows either level info (given a LevelVO) or end-of-level results (given a ResultsVO), with
 * next, replay, help, audio and close buttons. Info mode allows closing. Results mode hides Close,
 * disables closeEnabled and opens the Stars overlay. The first time level 12 is shown, _locked
 * blocks every button until the results tutorial reports closing. The object survives location
 * loads, and IsWeb picks the Next icon and is passed to the content setup.
 */
using UnityEngine;

public class OverlayResults : AbstractTransmissionOverlay {

	public const float kButtonSpacingWeb = 40f;
	public const float kButtonSpacingMobile = 54f;

	public bool IsWeb = false;

	private tk2dButton _buttonHelp;
	private ComponentButton _buttonMusic;
	private ComponentButton _buttonFX;
	private tk2dButton _buttonNext;
	private tk2dButton _buttonReplay;
	private tk2dButton _buttonClose;

	private Transform _borderButton;
	private Transform _borderFull;

	private ComponentResultsGameContent _containerGameContent;

	private tk2dTextMesh _textTitle;
	private Vector3 _starScale;

	/// <summary>
	/// True only during the first-time tutorial; every button handler returns early while set, and
	/// IsLocked exposes it.
	/// </summary>
	private bool _locked = false;

	/// <summary>
	/// Null in info mode; Escape, Next, Help and the tutorial callback use this to tell the modes
	/// apart.
	/// </summary>
	private ResultsVO _result;
	private LevelVO _level;

	public OverlayResults (string overlay) : base(overlay) {

	}

	public bool IsLocked {
		get {
			return _locked;
		}
	}

	/// <summary>
	/// Escape acts as Next, and only in results mode.
	/// </summary>
	void Update () {
		// keyboard close
		if(Input.GetKeyUp(KeyCode.Escape) && IsShowing && !IsHiding && _result != null) {
			HandleNext(null);
		}

		base.Update();
	}

	protected override void OnCreate() {
		DontDestroyOnLoad(gameObject);

		_textTitle = transform.FindChild("TextTitle").GetComponent<tk2dTextMesh>();

		_borderButton = transform.FindChild("BorderCornered");
		_borderFull = transform.FindChild("Border");
		
		_containerGameContent = transform.FindChild("ContainerGameContent").GetComponent<ComponentResultsGameContent>();

		_buttonHelp = transform.FindChild("ButtonHelp").GetComponent<tk2dButton>();
		_buttonMusic = transform.FindChild("ButtonMusic").GetComponent<ComponentButton>();
		_buttonFX = transform.FindChild("ButtonFX").GetComponent<ComponentButton>();
		_buttonNext = transform.FindChild("ButtonNext").GetComponent<tk2dButton>();
		_buttonReplay = transform.FindChild("ButtonReplay").GetComponent<tk2dButton>();
		_buttonClose = transform.FindChild("ButtonClose").GetComponent<tk2dButton>();

		// Every button uses the main camera for its input.
		_buttonHelp.viewCamera = Camera.main;
		_buttonMusic.viewCamera = Camera.main;
		_buttonFX.viewCamera = Camera.main;
		_buttonNext.viewCamera = Camera.main;
		_buttonReplay.viewCamera = Camera.main;
		_buttonClose.viewCamera = Camera.main;

		_buttonNext.ButtonPressedEvent += HandleNext;
		_buttonReplay.ButtonPressedEvent += HandleReplay;
		_buttonHelp.ButtonPressedEvent += HandleHelp;
		_buttonMusic.ButtonPressedEvent += HandleMusic;
		_buttonFX.ButtonPressedEvent += HandleFX;
		_buttonClose.ButtonPressedEvent += HandleClose;

		base.OnCreate();
	}

	protected override void OnShowStart (object data) {
		// Info mode: the bordered corner frame is shown and closing stays allowed.
		if(data is LevelVO) {
			closeEnabled = true;

			_level = data as LevelVO;
			AnalyticsController.TrackPage("LevelInfo " + _level.name);
			
			_textTitle.text = "NETWORK " + _level.name;
			_textTitle.Commit();
			
			_borderButton.gameObject.SetActive(true);
			_borderFull.gameObject.SetActive(false);
			
			// The Next icon name gets a "Web" suffix when IsWeb is set.
			_buttonNext.GetComponent<tk2dSprite>().SetSprite("IconMenuBig" + (IsWeb ? "Web" : string.Empty));
		} else {
			// Any non-LevelVO data is read as a ResultsVO, so the data must be one of the two
			// types.
			soundEnabled = false;

			closeEnabled = false;

			_result = data as ResultsVO;
			_level = _result.level;

			AnalyticsController.TrackPage("Results " + _level.name);

			_textTitle.text = "NETWORK COMPLETE";
			_textTitle.Commit();

			_buttonClose.gameObject.SetActive(false);

			_borderButton.gameObject.SetActive(false);
			_borderFull.gameObject.SetActive(true);

			// Stars shows this result's score alongside the panel.
			RequestOverlayOpen("Stars", _result, false);
		}

		// Level id 12, first showing only: locks the overlay and blocks closing.
		if(_level.id == 12 && !TutorialResults.HasSeen) {
			closeEnabled = false; 
			_locked = true;
		}

		_containerGameContent.Setup(_level, _result, IsWeb, this, _locked);
		_containerGameContent.gameObject.SetActive(true);

		_buttonMusic.ToggleActive(AudioController.IsMusicEnabled, false);
		_buttonFX.ToggleActive(AudioController.IsFXEnabled, false);

		base.OnShowStart(data);
	}

	/// <summary>
	/// The tutorial spawns once showing finishes; HasSeen is set at once so it appears only the
	/// first time.
	/// </summary>
	protected override void OnShowComplete () {
		base.OnShowComplete();
	
		if(_locked) {
			TutorialResults tutorialResults = UtilsGeneric.InstantiateResource<TutorialResults>("Prefabs/Game/Tutorials/PrefabTutorialResult");
			tutorialResults.EventOverlayClosed += HandleTutorialClosed;
			TutorialResults.HasSeen = true;
		}
	}

	/// <summary>
	/// Needs an OverlayStars in the scene, as opened in results mode; otherwise the cast result is
	/// null.
	/// </summary>
	public void SetStars(int newAmount, float delay = 0f) {
		OverlayStars overlayStars = (OverlayStars)FindObjectOfType(typeof(OverlayStars));
		overlayStars.SetStars(newAmount, true, delay);
	}

	/// <summary>
	/// Closes Stars, records a restart if a game is still running and unfinished, then reloads the
	/// level.
	/// </summary>
	void HandleReplay(tk2dButton source) {
		if(!IsShowing || IsHiding || _locked) {
			return;
		}

		if(_controller.IsOverlayShowing("Stars")) {
			RequestOverlayClose("Stars");
		}

		GameEngine ge = FindObjectOfType(typeof(GameEngine)) as GameEngine;
		if(ge != null && !ge.IsComplete) {
			AnalyticsController.TrackSession(ge.sessionId, SessionState.Restarted, ge.gameTime, ge.actions, PlayerController.GetPlayCount(_level));
			AnalyticsController.TrackLevelEvent(_level, "Restart", ge.gameTime);
		}

		RequestLocation("GameReload", _level);
		close();
	}

	void HandleNext(tk2dButton source) {
		if(!IsShowing || IsHiding || _locked) {
			return;
		}

		// LevelSelect receives the result in results mode, otherwise the level.
		RequestLocation("LevelSelect", (_result == null ? (object)_level : (object)_result));
		close();
	}

	void HandleFX(tk2dButton source) {
		if(!IsShowing || IsHiding || _locked) {
			return;
		}
		
		AudioController.IsFXEnabled = !AudioController.IsFXEnabled;
		_buttonFX.ToggleActive(AudioController.IsFXEnabled, false);
	}

	void HandleMusic(tk2dButton source) {
		if(!IsShowing || IsHiding || _locked) {
			return;
		}

		AudioController.IsMusicEnabled = !AudioController.IsMusicEnabled;
		_buttonMusic.ToggleActive(AudioController.IsMusicEnabled, false);
	}
	
	void HandleHelp(tk2dButton source) {
		if(!IsShowing || IsHiding || _locked) {
			return;
		}
		
		if(_controller.IsOverlayShowing("Stars")) {
			RequestOverlayClose("Stars");
		}
		
		// With a result, OverlayHelp keeps it and returns to ResultsWeb when closed.
		_controller.RequestOverlayOpen("Help", (_result != null ? (object)_result : (object)_level), this);
	}

	void HandleClose(tk2dButton source) {
		if(!IsShowing || IsHiding || _locked) {
			return;
		}

		// Break tracking
		if(_controller.currentLocation is ViewGame) {
			(_controller.currentLocation as ViewGame).TrackLocation();
		} else {
			AnalyticsController.TrackPage(_controller.currentLocation.viewName);
		}
		close();
	}

	protected override void OnTapOutside () {
		HandleClose(null);
	}

	/// <summary>
	/// Closing is re-allowed only in info mode; the content is rebuilt unlocked.
	/// </summary>
	void HandleTutorialClosed () {
		closeEnabled = (_result == null);
		_locked = false;

		_containerGameContent.Setup(_level, _result, IsWeb, this, _locked);
	}
}
