/*
 * Drives a horizontally scrolling level-select screen. RoutineShow works out which level to focus
 * on, builds one level set per world plus a trophy panel in a single container, and may play an
 * unlock sequence. Update handles drag and flick scrolling, eases the container toward
 * _scrollTarget, and scales per-world menu audio by how much of each set is on screen. Tweened
 * moves, input and button handlers share _scrollTarget, _scrollLocked and the container position.
 * On hide, RoutineHideToLevel keeps the view alive past its hide until the level transition ends,
 * and only then destroys it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class ViewLevelSelect : AbstractLocationView
{
	public const string LOCATION = "LevelSelect";
	
	public float backgroundParallaxAmount = 0.5f;
	
	/// <summary>
	/// Used both as the largest container-to-target gap in world units that still counts as settled
	/// for taps, and as a start delay in seconds.
	/// </summary>
	public const float kTapThreshold = 0.15f;
	/// <summary>
	/// Threshold of the same kind as the fixed 5 used in Update.
	/// </summary>
	public const float kFlickThreshold = 30;
	/// <summary>
	/// Multiplied by Time.deltaTime to give the per-frame Lerp factor.
	/// </summary>
	public const float kFlickEase = 5;
	public const float kFlickScale = 1.4f;
	/// <summary>
	/// Added to the negative half screen width when computing scrollMax, so the last set can scroll
	/// this far past the screen's left half.
	/// </summary>
	public const float kEdgeWidth = 350f;
	/// <summary>
	/// World units per second for untimed moves; the resulting duration is clamped to 0.5–1.3
	/// seconds.
	/// </summary>
	public const float kScrollSpeed = 450;
	
	public Transform prefabSet;
	public Transform prefabBackgroundIcons;
	public Transform prefabTrophies;
	
	ComponentButton _buttonHome;
	tk2dButton _buttonOptions;
	tk2dSprite _spriteHome1;
	tk2dSlicedSprite _spriteOverlay;
	ComponentScrollbar _scrollbar;
	
	int _particleIndex;
	int _particlesMax;
	
	Transform _containerLevelSets;
	BackgroundRenderer _background;
	Transform _backgroundIcons;
	
	/// <summary>
	/// Button chosen by a selection handler; RoutineHideToLevel centres, keeps and scales it during
	/// the transition out.
	/// </summary>
	ComponentLevelButtonFlat _targetButton;
	WorldVO _targetWorld;
	ComponentTrophyPanel _trophies;
	/// <summary>
	/// Maps each world to its instantiated set; insertion order matches the left-to-right layout
	/// order.
	/// </summary>
	Dictionary<WorldVO, ComponentLevelSet> _lookupSets;
	bool _isMoving;
	bool _showComplete;
	bool _scrollLocked;
	/// <summary>
	/// Set once a drag has moved more than 5 units from _scrollStart, so the release is not treated
	/// as a tap.
	/// </summary>
	bool _hasMoved;
	/// <summary>
	/// While true, DestroyView does nothing, so hide animations can outlive OnHideComplete.
	/// </summary>
	bool _overrideDestroy;
	
	InputBuffer _mouseBuffer;
	/// <summary>
	/// Container x that the view eases toward whenever no drag is in progress.
	/// </summary>
	float _scrollTarget;
	/// <summary>
	/// Container x at the moment the current drag began.
	/// </summary>
	float _scrollStart;

	/// <summary>
	/// Locked level buttons collected by the sets during Setup; unlock sequences animate them.
	/// </summary>
	List<ComponentLevelButtonFlat> _lockedButtons;
	
	/// <summary>
	/// The container's x is clamped to the range -scrollMax to scrollMin.
	/// </summary>
	public float scrollMin { get; private set; }
	public float scrollMax { get; private set; }
	public bool mouseDown { get; private set; }
	
	public ViewLevelSelect() : base(LOCATION)
	{
	}
	
	protected override void OnCreate()
	{
		_showComplete = false;
		_particlesMax = 0;
		_scrollTarget = 0;
		
		// Pointer samples in world space, used for per-frame drag deltas and the flick sample on
		// release.
		_mouseBuffer = new InputBuffer(8);
		
		tk2dCameraAnchor lowerleft = transform.FindChild("Anchor (LowerLeft)").GetComponent<tk2dCameraAnchor>();
		tk2dCameraAnchor upperleft = transform.FindChild("Anchor (UpperLeft)").GetComponent<tk2dCameraAnchor>();
		
		// Both anchors follow the main camera, so the home and options buttons and the scrollbar
		// stay pinned to screen corners.
		lowerleft.AnchorCamera = Camera.main;
		upperleft.AnchorCamera = Camera.main;
		
		_containerLevelSets = transform.FindChild("ContainerLevelSets");
		
		_backgroundIcons = Instantiate(prefabBackgroundIcons) as Transform;
		_backgroundIcons.parent = transform;
		
		_background = FindObjectOfType<BackgroundRenderer>();
		
		_buttonHome = lowerleft.transform.FindChild("ButtonHome").GetComponent<ComponentButton>();
		_buttonOptions = upperleft.transform.FindChild("ButtonOptions").GetComponent<tk2dButton>();
		
		_spriteHome1 = _buttonHome.transform.FindChild("Sprite0").GetComponent<tk2dSprite>();
		
		_spriteOverlay = transform.FindChild("SpriteOverlay").GetComponent<tk2dSlicedSprite>();
		
		_scrollbar = lowerleft.transform.FindChild("ContainerScrollBar").GetComponent<ComponentScrollbar>();
		
		// The scrollbar is set up only on Web; RoutineShow also shows it only on Web.
		if (ApplicationController.platform == Platform.Web)
		{
			_scrollbar.Setup(this);
		}
		
		_buttonHome.ButtonPressedEvent += HandleHome;
		_buttonOptions.ButtonPressedEvent += HandleOptions;
		// Unsubscribed in both OnHideStart and OnDestroy; removing a handler that is not
		// subscribed is a no-op for C# events.
		ApplicationController.EventResolutionChanged += HandleEventResolutionChanged;
	}
	
	protected override void OnShowStart(object data)
	{
		AnalyticsController.TrackPage(LOCATION);
		StartCoroutine(RoutineShow(data));
	}
	
	protected override void OnHideStart()
	{
		ApplicationController.EventResolutionChanged -= HandleEventResolutionChanged;
		
		// A string-based StopCoroutine only stops coroutines started by name, which is why
		// RoutineParticles is started with a string.
		StopCoroutine("RoutineParticles");
		
		// Going to Title fades the controls but skips destruction; going to a level or shape runs
		// the long transition; any other target completes the hide at once.
		if (_controller.targetLocation == "Title")
		{
			MenuAudio.instance.FadeLevelsToTitle();
			
			_buttonOptions.gameObject.SetActive(false);
			
			HOTween.Kill(_buttonHome);
			HOTween.To(_buttonHome, 0.3f, new TweenParms().Prop("buttonAlpha", 0).Ease(EaseType.EaseInQuad));
			
			if (ApplicationController.platform == Platform.Web)
			{
				HOTween.Kill(_scrollbar);
				HOTween.To(_scrollbar, 0.3f, new TweenParms().Prop("alpha", 0).Ease(EaseType.EaseInQuad));
			}
			
			_overrideDestroy = true;
		}
		else if (_controller.targetLocation == "ShapeWeb" || _controller.targetLocation == "ShapeMobile" || _controller.targetLocation == "Level")
		{
			_overrideDestroy = true;
			StartCoroutine(RoutineHideToLevel());
		}
		else
		{
			MenuAudio.instance.FadeLevelsOut(-1);
			
			OnHideComplete();
		}
		
		RequestOverlayClose("Stars");
	}
	
	protected void OnDestroy()
	{
		_buttonHome.ButtonPressedEvent -= HandleHome;
		_buttonOptions.ButtonPressedEvent -= HandleOptions;
		
		ApplicationController.EventResolutionChanged -= HandleEventResolutionChanged;
		
		Resources.UnloadUnusedAssets();
	}
	
	public override void DestroyView()
	{
		// Base destruction is skipped while a hide transition still needs this object;
		// RoutineHideToLevel clears the flag before calling this again.
		if (!_overrideDestroy)
		{
			base.DestroyView();
		}
	}
	
	protected void Update()
	{
		// Escape works only once the view is fully shown and idle. It closes the first open
		// overlay in the order Options, GameComplete, LevelComplete, Help, and otherwise goes
		// home.
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			if (IsShowing && !IsHiding && _showComplete && !_isMoving)
			{
				if (_controller.IsOverlayShowing("Options"))
				{
					_controller.RequestOverlayClose("Options");
				}
				else if (_controller.IsOverlayShowing("GameComplete"))
				{
					_controller.RequestOverlayClose("GameComplete");
				}
				else if (_controller.IsOverlayShowing("LevelComplete"))
				{
					_controller.RequestOverlayClose("LevelComplete");
				}
				else if (_controller.IsOverlayShowing("Help"))
				{
					GameObject.FindObjectOfType<OverlayHelp>().CloseHelp();
				}
				else
				{
					// A null source lets HandleHome skip its IsHitBlocked check.
					HandleHome(null);
				}
			}
		}
		
		// Skipped while a level is being opened, and until the sets and trophy panel exist.
		if (_targetButton == null && _lookupSets != null && _trophies != null)
		{
			float loopOverhang = MenuAudio.instance.loopWidthOverhang;
			Rect cameraWorldRect = UtilsCamera.GetCameraWorldRect(Camera.main);
			foreach (KeyValuePair<WorldVO, ComponentLevelSet> p in _lookupSets)
			{
				ComponentLevelSet set = p.Value;
				// Each set counts as at least one screen wide. Example: camera xMin -480, xMax
				// 480, set at x 300, width 1200, overhang 100 gives xmin 200 and xmax clamped to
				// 480, so scale = 280 / 960 ≈ 0.29.
				float sw = Mathf.Max(set.width, cameraWorldRect.width);
				float xmin = Mathf.Clamp(set.transform.position.x - loopOverhang, cameraWorldRect.xMin, cameraWorldRect.xMax);
				float xmax = Mathf.Clamp(set.transform.position.x + sw + loopOverhang, cameraWorldRect.xMin, cameraWorldRect.xMax);
				
				float scale = (xmax - xmin) / cameraWorldRect.width;
				
				MenuAudio.instance.SetWorldScale(DataController.GetWorldIndex(p.Key.id) - 1, scale);
				// Sets with no overlap with the camera rectangle are deactivated; their audio
				// scale is 0 as well.
				set.gameObject.SetActive(!(xmin >= cameraWorldRect.xMax || xmax <= cameraWorldRect.xMin));
			}
			
			// The trophy panel is treated as two screen-width regions side by side, each driving
			// its own audio scale index.
			Vector3 trophyPosition = _trophies.transform.position;
			float xmin1 = Mathf.Clamp(trophyPosition.x - loopOverhang, cameraWorldRect.xMin, cameraWorldRect.xMax);
			float xmax1 = Mathf.Clamp(trophyPosition.x + (cameraWorldRect.width) + loopOverhang, cameraWorldRect.xMin, cameraWorldRect.xMax);
			float xmin2 = Mathf.Clamp(trophyPosition.x + (cameraWorldRect.width) - loopOverhang, cameraWorldRect.xMin, cameraWorldRect.xMax);
			float xmax2 = Mathf.Clamp(trophyPosition.x + (cameraWorldRect.width * 2) + loopOverhang, cameraWorldRect.xMin, cameraWorldRect.xMax);
			
			MenuAudio.instance.SetWorldScale(7, (xmax1 - xmin1) / cameraWorldRect.width);
			MenuAudio.instance.SetWorldScale(8, (xmax2 - xmin2) / cameraWorldRect.width);
		}
		
		// The view itself opens Stars in RoutineShow, so one showing overlay does not block
		// dragging; any further overlay, a running tween of this view, hiding or a locked scroll
		// does.
		if (_controller.showingOverlays.Length > 1 || HOTween.IsTweening(this) || IsHiding || !IsShowing || _scrollLocked)
		{
			return;
		}
		
		// A drag cannot start or continue while the scrollbar holds focus.
		if (Input.GetMouseButton(0) && !_scrollbar.HasFocus)
		{
			// The first touch is used when there is one, otherwise the mouse position. The z value
			// projects onto the plane at world z 0 in front of the camera.
			Vector2 mp = Input.touchCount > 0 ? Input.touches[0].position : (Vector2)Input.mousePosition;
			Vector3 p = Camera.main.ScreenToWorldPoint(new Vector3(mp.x, mp.y, -Camera.main.transform.position.z));
			// A press that begins over the scrollbar never starts a drag; once a drag has begun,
			// passing over the scrollbar does not stop it.
			if (mouseDown || !_scrollbar.GetHasFocus(mp))
			{
				if (!mouseDown)
				{
					_hasMoved = false;
					mouseDown = true;
					_mouseBuffer.Clear();
					_scrollStart = containerPosition.x;
				}
				
				_mouseBuffer.Capture(p);
				
				Vector3 delta = _mouseBuffer.current - _mouseBuffer.last;
				
				Vector3 mcp = containerPosition;
				mcp.x += delta.x;
				// Clamping here keeps the dragged content inside the same bounds MoveToPosition
				// uses.
				mcp.x = Mathf.Clamp(mcp.x,  -scrollMax, scrollMin);
				
				// The target follows the finger, so easing does nothing until release.
				_scrollTarget = mcp.x;
				
				containerPosition = mcp;
				
				if (!_hasMoved)
				{
					_hasMoved = Mathf.Abs(_scrollStart - mcp.x) > 5;
				}
			}
			else
			{
				mouseDown = false;
			}
			
		}
		else if (mouseDown)
		{
			// On release, a large enough x sample from the buffer throws the target further.
			// Example: sample 40 gives a target 56 units further, then clamped and rounded to a
			// whole unit.
			float sample = _mouseBuffer.SampleX(2);
			if (Mathf.Abs(sample) > 5)
			{
				_scrollTarget += sample * kFlickScale;
				_scrollTarget = Mathf.Round(Mathf.Clamp(_scrollTarget, -scrollMax, scrollMin));
			}
			
			mouseDown = false;
			_mouseBuffer.Clear();
		}
		
		if (!mouseDown)
		{
			Vector3 cp = containerPosition;
			// Exponential ease: at 60 fps each frame covers about 8% of the remaining gap (5 ×
			// 1/60).
			cp.x = Mathf.Lerp(cp.x, _scrollTarget, Time.deltaTime * kFlickEase);
			containerPosition = cp;
		}
	}
	
	IEnumerator RoutineShow(object data)
	{
		// fromLevel holds whenever the view is shown with level or results data.
		bool fromTitle = _controller.lastLocation == "Title";
		bool fromLevel = data is LevelVO || data is ResultsVO;
		
		// Dragging, particles and Escape-driven moves are held off until the starting position is
		// set.
		_scrollLocked = true;
		
		bool unlockedTrophyNetworks = false;
		bool unlockedTrophyStars = false;
		WorldVO unlockedWorld = null;
		LevelVO target = null;
		LevelVO lastPlayed = null;
		LevelVO nextLevel = null;
		List<LevelVO> unlockedLevels = new List<LevelVO>();
		
		_lockedButtons = new List<ComponentLevelButtonFlat>();
		
		//find level to "unlock"
		if (data is ResultsVO)
		{
			ResultsVO result = data as ResultsVO;
			
			// A newly unlocked world takes focus on its first level; otherwise the focus is the
			// level just played.
			if (result.unlockedWorld != null)
			{
				unlockedWorld = result.unlockedWorld;
				target = DataController.GetLevelForID(result.unlockedWorld.levels[0]);
			}
			else
			{
				target = result.level;
			}
			
			unlockedTrophyNetworks = result.trophyNetworks;
			unlockedTrophyStars = result.trophyStars;
			unlockedLevels = result.unlockedLevels;
		}
		else if (data is WorldVO)
		{
			target = DataController.GetLevelForID((data as WorldVO).levels[0]);
		}
		
		//get last played level
		if (PlayerController.lastPlayed != null)
		{
			lastPlayed = DataController.GetLevelForID(PlayerController.lastPlayed.id);
			
			// nextLevel ends as the first incomplete next level, or the last next level when all
			// are complete.
			List<int> next = lastPlayed.GetNextLevels();
			if (next.Count > 0)
			{
				for (int i = 0, l = next.Count; i < l; ++i)
				{
					nextLevel = DataController.GetLevelForID(next[i]);
					
					if (!PlayerController.IsLevelComplete(nextLevel))
					{
						break;
					}
				}
			}
			else
			{
				// At the end of a branch, follow first previous links back to the root, then
				// search forward from it for unlocked incomplete levels. If there are none, use
				// the first level of the following world.
				List<int> prev = lastPlayed.GetPrevLevels();
				if (prev.Count > 0)
				{
					LevelVO root = DataController.GetLevelForID(prev[0]);
					prev = root.GetPrevLevels();
					
					while (prev.Count > 0)
					{
						prev = root.GetPrevLevels();
						
						if (prev.Count > 0)
						{
							root = DataController.GetLevelForID(prev[0]);
						}
					}
					
					List<LevelVO> incomplete = new List<LevelVO>();
					FindNextLevel(root, incomplete);
					
					if (incomplete.Count == 0)
					{
						WorldVO world = DataController.GetNextWorld(DataController.GetWorldForID(root.worldID));
						if (world != null)
						{
							nextLevel = DataController.GetLevelForID(world.levels[0]);
						}
					}
					else
					{
						nextLevel = incomplete[0];
					}
				}
			}
		}
		
		// From Title the container starts one screen width to the right so content can slide in.
		// Example: pixelWidth 1920 at scale 2 gives sw 960 and container x 960.
		if (fromTitle)
		{
			float sw = (Camera.main.pixelWidth / ApplicationController.scale);
			MoveToPosition(-sw, true, false);
		}
		
		_buttonHome.buttonAlpha = 0;
		// The home button and scrollbar stay hidden until the starting position is set.
		_scrollbar.gameObject.SetActive(false);
		
		//wait for scroll reset
		yield return null;
		
		// RoutineCreateWorlds resets the container to scrollMin, which is why the Title offset is
		// applied again below.
		yield return StartCoroutine(RoutineCreateWorlds(unlockedLevels, _lockedButtons, unlockedWorld, unlockedTrophyNetworks, unlockedTrophyStars, fromLevel));
		
		MenuAudio.instance.UpdateSourceClips();
		
		if (!fromTitle)
		{
			MenuAudio.instance.SetTimbreIndex(GameAudio.instance.timbreIndex);
			MenuAudio.instance.FadeLevelsIn();
		}
		
		//set starting position
		if (fromTitle)
		{
			_background.SetColors(GameDefs.instance.levelSelect1, GameDefs.instance.levelSelect2, false);
			
			float sw = (Camera.main.pixelWidth / ApplicationController.scale);
			MoveToPosition(-sw, true, false);
		}
		else if (fromLevel)
		{
			MoveToLevel(lastPlayed, true);
			
			WorldVO lastWorld = DataController.GetWorldForID(lastPlayed.worldID);
			
			ComponentLevelButtonFlat lastButton = _lookupSets[lastWorld].GetButtonForLevel(lastPlayed);
			// The returning button is raised to the overlay layer for its 0.9 s scale-down, then
			// lowered back.
			lastButton.transform.SetLayer(GameDefs.kLayerOverlay);
			
			lastButton.PlayScaleDown();
			yield return new WaitForSeconds(0.9f);
			
			lastButton.transform.SetLayer(GameDefs.kLayerView);
		}
		
		_scrollLocked = false;
		
		// Only one sequence plays. Trophy unlocks take priority over a world unlock, then a replay
		// of the level just played, then a plain move to the target.
		if (target != null)
		{
			if (unlockedTrophyNetworks)
			{
				StartCoroutine(PlayTrophyUnlockSequence(lastPlayed, true));
			}
			else if (unlockedTrophyStars)
			{
				StartCoroutine(PlayTrophyUnlockSequence(lastPlayed, false));
			}
			else if (unlockedWorld != null)
			{
				// The world sequence moves back only when the next level is not the new world's
				// first level.
				StartCoroutine(PlayWorldUnlockSequence(lastPlayed, target, nextLevel != target));
			}
			else if (target == lastPlayed)
			{
				StartCoroutine(PlayLevelUnlockSequence(lastPlayed, nextLevel, _lockedButtons));
			}
			else
			{
				MoveToLevel(target, true);
			}
		}
		else
		{
			// From Title this animates after a 0.15 s delay; otherwise it snaps.
			MoveToLevel(lastPlayed, !fromTitle, kTapThreshold);
		}
		
		_spriteHome1.gameObject.SetActive(ApplicationController.platform == Platform.Mobile);
		_scrollbar.gameObject.SetActive(ApplicationController.platform == Platform.Web);
		
		if (ApplicationController.platform == Platform.Web)
		{
			HOTween.Kill(_scrollbar);
			HOTween.From(_scrollbar, 0.3f, new TweenParms().Prop("alpha", 0).Ease(EaseType.EaseOutQuad).Delay(fromTitle ? 1 : 0));
		}
		
		HOTween.Kill(_buttonHome);
		HOTween.To(_buttonHome, 0.3f, new TweenParms().Prop("buttonAlpha", 1).Ease(EaseType.EaseOutQuad).Delay(fromTitle ? 1 : 0));
		
		_showComplete = true;
		
		OnShowComplete();
		
		// When Stars is already open from before, it is moved to the view layer instead of being
		// reopened.
		if (!_controller.IsOverlayShowing("Stars"))
		{
			if (fromTitle)
			{
				yield return new WaitForSeconds(1f);
			}
			
			RequestOverlayOpen("Stars", null, false);
		}
		else
		{
			OverlayStars overlay = GameObject.FindObjectOfType<OverlayStars>();
			overlay.transform.SetLayer(GameDefs.kLayerView);
		}
		
		// Particles run only if some set reported particle buttons.
		if (_particlesMax > 0)
		{
			StartCoroutine("RoutineParticles");
		}
	}
	
	IEnumerator RoutineCreateWorlds(List<LevelVO> unlockedLevels, List<ComponentLevelButtonFlat> buttons, WorldVO unlockedWorld, bool unlockedTrophyNetworks, bool unlockedTrophyStars, bool fromLevel)
	{
		_lookupSets = new Dictionary<WorldVO, ComponentLevelSet>();
		
		// Both bounds start as extremes so Mathf.Max takes the first set's value; scrollMin is
		// then fixed at -200.
		scrollMin = float.MaxValue;
		scrollMax = float.MinValue;
		
		float screenSize = (Camera.main.pixelWidth / ApplicationController.scale);
		float screenEdge = -(screenSize * 0.5f);
		
		scrollMin = -200;
		
		float cx = 0;
		
		// World indices start at 1. Sets are laid left to right, each advancing cx by width +
		// spacing.
		for (int i = 1, l = DataController.GetNumOfWorlds(), si = 0; i < l; ++i, ++si)
		{
			//wait between set creations
			if (!fromLevel)
			{
				yield return null;
			}
			
			WorldVO world = DataController.GetWorldAt(i);
			
			// The world just unlocked is built locked, so PlayWorldUnlockSequence can animate
			// set.PlayUnlock on it.
			bool IsUnlocked = (world != unlockedWorld && PlayerController.IsWorldUnlocked(world));
			
			ComponentLevelSet set = (Instantiate(prefabSet) as Transform).GetComponent<ComponentLevelSet>();
			set.transform.parent = _containerLevelSets;
			set.EventLevelSelected += HandleLevelSelected;
			set.EventShapeSelected += HandleEventShapeSelected;
			set.Setup(world, IsUnlocked, unlockedLevels, buttons);
			
			set.transform.localPosition = new Vector3(cx, 0, 0);
			
			_lookupSets.Add(world, set);
			
			_particlesMax = Mathf.Max(_particlesMax, set.particleButtonsCount);
			
			// Example: screen 960 gives screenEdge -480; a set at cx 0, width 1000 gives 1000 -
			// 480 + 350 = 870.
			scrollMax = Mathf.Max(scrollMax, cx + set.width + (screenEdge + kEdgeWidth));
			
			cx += set.width + set.spacing;
		}
		
		if (!fromLevel)
		{
			yield return null;
		}
		
		_trophies = (Instantiate(prefabTrophies) as Transform).GetComponent<ComponentTrophyPanel>();
		_trophies.transform.parent = _containerLevelSets;
		_trophies.Setup(this, unlockedTrophyNetworks, unlockedTrophyStars);
		_trophies.transform.localPosition = new Vector3(cx, 0, 0);
		
		// The trophy panel sits after the last set, and its right edge can extend scrollMax.
		scrollMax = Mathf.Max(scrollMax, cx + _trophies.width);
		
		cx += _trophies.width + _trophies.spacing;
		
		_scrollTarget = scrollMin;
		
		containerPosition = new Vector3(_scrollTarget, 0, 0);
	}
	
	IEnumerator RoutineHideToLevel()
	{
		_scrollLocked = true;
		
		// The tween target puts the button's container-local x, and the negative of its world y,
		// at the view origin.
		Vector3 cp = _targetButton.transform.position;
		cp = new Vector3(-_containerLevelSets.InverseTransformPoint(cp).x, -cp.y, 0);
		
		HOTween.Kill(this);
		HOTween.To(this, 0.7f, new TweenParms().Prop("containerPosition", cp).Ease(EaseType.EaseInOutQuad));
		
		StopCoroutine("RoutineParticles");
		
		MenuAudio.instance.StopLevels();
		
		// Raised to the overlay layer so the button stays visible above the fading overlay sprite.
		_targetButton.transform.SetLayer(GameDefs.kLayerOverlay);
		
		_spriteOverlay.dimensions = ApplicationController.mainCameraDimensions;
		_spriteOverlay.gameObject.SetActive(true);
		
		HOTween.Kill(_spriteOverlay);
		HOTween.To(_spriteOverlay, 0.7f, new TweenParms().Prop("color", _spriteOverlay.color.SetAlpha(1)).Ease(EaseType.EaseOutQuad));
		
		yield return new WaitForSeconds(0.75f);
		
		// Reparented so that destroying the container below does not destroy the button.
		_targetButton.transform.parent = transform;
		
		float loadStartTime = Time.realtimeSinceStartup;
		
		Destroy(_containerLevelSets.gameObject);
		Destroy(_buttonHome.gameObject);
		Destroy(_buttonOptions.gameObject);
		Destroy(_backgroundIcons.gameObject);
		Destroy(_scrollbar.gameObject);
		
		// Hide completes here while this object stays alive, because _overrideDestroy is still
		// true.
		OnHideComplete();
		
		//wait for ui unload
		yield return null;
		
		//wait for level load
		yield return null;
		yield return null;
		
		// Enforces at least 0.5 s since the unload began, but always waits at least 0.1 s.
		// Example: 0.2 s elapsed gives 0.3 s; 0.6 s elapsed gives 0.1 s.
		float loadTime = Mathf.Max(0.5f - (Time.realtimeSinceStartup - loadStartTime), 0.1f);
		yield return new WaitForSeconds(loadTime);
		
		yield return null;
		
		// Dark world colours are used unless the new location is a ViewShape.
		if (!(_controller.currentLocation is ViewShape))
		{
			_background.SetColors(_targetWorld.colorDark1, _targetWorld.colorDark2, false, 2f);
		}
		else
		{
			_background.SetColors(_targetWorld.color1, _targetWorld.color2, false, 2f);
		}
		
		_targetButton.PlayScaleUp();
		
		yield return new WaitForSeconds(0.5f);
		
		HOTween.To(_spriteOverlay, 0.8f, new TweenParms().Prop("color", _spriteOverlay.color.SetAlpha(0)).Ease(EaseType.EaseOutQuad));
		
		yield return new WaitForSeconds(0.8f);
		
		// The flag must be cleared first, or DestroyView would return without destroying.
		_overrideDestroy = false;
		DestroyView();
	}
	
	IEnumerator RoutineParticles()
	{
		_particleIndex = 0;
		
		// Each loop section, every set plays particles for the same index. The index runs from 0
		// up to _particlesMax inclusive, then wraps. While scrolling is locked the index is held
		// but the wait still runs.
		while(true)
		{
			if (!_scrollLocked)
			{
				foreach (ComponentLevelSet set in _lookupSets.Values)
				{
					set.PlayButtonParticles(_particleIndex);
				}
				
				_particleIndex++;
				
				if (_particleIndex > _particlesMax)
				{
					_particleIndex = 0;
				}
			}
			
			yield return new WaitForSeconds(MenuAudio.kLoopSectionLength);
		}
	}
	
	/// <summary>
	/// A null level or one in world 0 falls back to the first level of world 1. Returns the tween
	/// duration so callers can wait on it.
	/// </summary>
	float MoveToLevel(LevelVO level, bool force=false, float delay=0, float speed=-1, EaseType ease=EaseType.EaseInOutQuad)
	{
		if (level == null || level.worldID == 0)
		{
			level = DataController.GetLevelForID(DataController.GetWorldForID(1).levels[0]);
		}
		
		WorldVO world = DataController.GetWorldForID(level.worldID);
		
		if (world.id > 0)
		{
			ComponentLevelSet set = _lookupSets[world];
			ComponentLevelButtonFlat button = set.GetButtonForLevel(level);
			float px = _containerLevelSets.InverseTransformPoint(button.transform.position).x;
			return MoveToPosition(px, force, true, ease, delay, speed);
		}
		
		return 0;
	}
	
	float MoveToButton(ComponentLevelButtonFlat button, bool force=false, float delay=0, float speed=-1, EaseType ease=EaseType.EaseInOutQuad)
	{
		if (button == null) return 0;
		
		float px = _containerLevelSets.InverseTransformPoint(button.transform.position).x;
		return MoveToPosition(px, force, true, ease, delay, speed);
	}
	
	float MoveToPosition(float px, bool force=false, bool clamp=true, EaseType ease=EaseType.EaseInOutQuad, float delay=0, float speed=-1)
	{
		// Content position px maps to container x = -px, rounded to whole units and, if clamp is
		// set, kept within the scroll bounds.
		Vector3 cp = new Vector3(Mathf.Round(clamp ? Mathf.Clamp(-px, -scrollMax, scrollMin) : -px), 0, 0);
		
		_scrollTarget = cp.x;
		
		// A forced move snaps at once, updates the target as well, and returns 0.
		if (force)
		{
			containerPosition = cp;
			_isMoving = false;
			return 0f;
		}
		
		_isMoving = true;
		
		float d = Mathf.Abs(_scrollTarget - containerPosition.x);
		// An explicit speed gives distance / speed. Otherwise distance / 450 is clamped: 900 units
		// gives 1.3 s, 90 units gives 0.5 s.
		float t = speed > -1 ? (d / speed) : Mathf.Clamp(d / kScrollSpeed, 0.5f, 1.3f);
		
		HOTween.Kill(this);
		// The tween drives the containerPosition property by name, so renaming that property would
		// break every tweened move.
		HOTween.To(this, t, new TweenParms().Prop("containerPosition", cp).Ease(ease).Delay(delay).OnComplete(HandleMoveComplete));
		
		return t;
	}
	
	void HandleMoveComplete()
	{
		_isMoving = false;
	}
	
	/// <summary>
	/// Depth-first search: unlocked incomplete levels are collected, unlocked complete ones are
	/// searched further, and locked ones end their branch.
	/// </summary>
	void FindNextLevel(LevelVO start, List<LevelVO> incomplete)
	{
		List<int> next = start.GetNextLevels();
		for (int i = 0, l = next.Count; i < l; ++i)
		{
			LevelVO l2 = DataController.GetLevelForID(next[i]);
			var unlocked = PlayerController.IsLevelUnlocked(l2);
			var completed = PlayerController.IsLevelComplete(l2);
			
			if (unlocked && !completed)
			{
				incomplete.Add(l2);
			}
			else if (unlocked && completed)
			{
				FindNextLevel(l2, incomplete);
			}
		}
	}
	
	IEnumerator PlayTrophyUnlockSequence(LevelVO lastPlayed, bool isNetworks)
	{
		MenuAudio.instance.FadeLevelsOut();
		
		if (isNetworks)
		{
			MenuAudio.instance.LoadTrophyBlueAssets();
		}
		else
		{
			MenuAudio.instance.LoadTrophyGoldAssets();
		}
		
		yield return null;
		
		_scrollLocked = true;
		
		// The lock's x in container space is taken before the snap below, so it does not depend on
		// the current scroll.
		Vector3 tp = isNetworks ? _trophies.lockNetworks.transform.position : _trophies.lockStars.transform.position;
		float tx =  _containerLevelSets.InverseTransformPoint(tp).x;
		
		MoveToLevel(lastPlayed, true);
		
		yield return new WaitForSeconds(0.1f);
		
		float tt = MoveToPosition(tx, false);
		
		yield return new WaitForSeconds(tt);
		
		// The unlock animations get 3 s, or 5 s for the networks lock, before scrolling is freed.
		float delay = 3f;
		
		if (isNetworks)
		{
			delay += 2.0f;
			_trophies.UnlockLevels();
		}
		else
		{
			_trophies.UnlockStars();
		}
		
		//wait for tween
		yield return new WaitForSeconds(delay);
		
		_scrollLocked = false;
	}
	
	IEnumerator PlayWorldUnlockSequence(LevelVO lastPlayed, LevelVO target, bool moveBack)
	{
		_scrollLocked = true;
		
		MoveToLevel(lastPlayed, true);
		
		ComponentLevelSet set = _lookupSets[DataController.GetWorldForID(target.worldID)];
		
		yield return new WaitForSeconds(0.1f);
		
		// Waits for the tween to the world's start button plus 0.2 s, then for the set's own
		// unlock routine.
		yield return new WaitForSeconds(MoveToButton(set.buttonStart) + 0.2f);
		
		yield return StartCoroutine(set.PlayUnlock());
		
		if (moveBack)
		{
			if (_lockedButtons.Count > 0)
			{
				// skipMove is set because the view has just moved and should not snap back before
				// showing the locked buttons.
				yield return StartCoroutine(PlayLevelUnlockSequence(lastPlayed, _lockedButtons[0].level, _lockedButtons, true));
			}
			else
			{
				yield return new WaitForSeconds(MoveToLevel(lastPlayed));
			}
		}
		
		_scrollLocked = false;
	}
	
	IEnumerator PlayLevelUnlockSequence(LevelVO level, LevelVO nextLevel, List<ComponentLevelButtonFlat> buttons, bool skipMove=false)
	{
		_scrollLocked = true;
	
		if (!skipMove)
		{
			MoveToLevel(level, true);
		}
		
		// The next level counts only if it is not yet complete.
		bool available = nextLevel != null && !PlayerController.IsLevelComplete(nextLevel);

		if (available && buttons.Count > 0)
		{
			// Every collected locked button plays its unlock after the move, not only those in
			// nextLevel's world.
			yield return new WaitForSeconds(MoveToLevel(nextLevel) + 0.2f);
						
			for (int i = 0, l = buttons.Count; i < l; ++i)
			{
				buttons[i].PlayUnlock();
			}
		}
		else if (available && level.worldID != nextLevel.worldID)
		{
			ComponentLevelSet set = _lookupSets[DataController.GetWorldForID(nextLevel.worldID)];
			
			yield return new WaitForSeconds(MoveToButton(set.buttonStart) + 0.2f);
		}
		
		_scrollLocked = false;
	}
	
	/// <summary>
	/// Same conditions that make Update ignore input, exposed for other components.
	/// </summary>
	public bool IsScrollBlocked
	{
		get
		{
			return _scrollLocked ||
				_controller.showingOverlays.Length > 1 ||
				HOTween.IsTweening(this) ||
				IsHiding || 
				!IsShowing;
		}
	}
	
	/// <summary>
	/// Taps are also refused right after a drag and until the container is within 0.15 units of its
	/// target.
	/// </summary>
	public bool IsHitBlocked { get { return IsScrollBlocked || _hasMoved || Mathf.Abs(_scrollTarget - _containerLevelSets.localPosition.x) > kTapThreshold; } }
	
	void HandleEventShapeSelected(WorldVO world, ComponentLevelButtonFlat button)
	{
		if (IsHitBlocked)
		{
			return;
		}
		
		// _targetButton and _targetWorld must be set before RequestLocation, because
		// RoutineHideToLevel reads both.
		_targetButton = button;
		_targetWorld = world;
		
		GameAudio.instance.SetTimbreIndex(MenuAudio.loopIndexA);
		
		MenuAudio.instance.PlayLevelStart();
		
		RequestLocation((ApplicationController.platform == Platform.Web) ? "ShapeWeb" : "ShapeMobile", world);
	}
	
	void HandleLevelSelected(LevelVO level, ComponentLevelButtonFlat button)
	{
		if (IsHitBlocked)
		{
			return;
		}
		
		_targetButton = button;
		_targetWorld = DataController.GetWorldForID(level.worldID);
		
		GameAudio.instance.SetTimbreIndex(MenuAudio.loopIndexA);
		
		MenuAudio.instance.PlayLevelStart();
		
		RequestLocation("Level", level);
	}
	
	void HandleHome(tk2dButton source)
	{
		// Escape calls this with a null source, which bypasses the hit check.
		if (IsHitBlocked && source != null)
		{
			return;
		}
		
		float sw = (Camera.main.pixelWidth / ApplicationController.scale);
		
		// Slides content one screen width to the right; Title is requested with a delay equal to
		// the tween's duration.
		float delay = MoveToPosition(-sw, false, false);
		
		_controller.RequestLocation("Title", delay, true);
	}
	
	void HandleOptions(tk2dButton source)
	{
		if (IsHitBlocked)
		{
			return;
		}
		
		RequestOverlayOpen("Options", null, false);
	}
	
	public Vector3 containerPosition
	{
		// Returns zero before the container is found or after it is destroyed.
		get { return _containerLevelSets != null ? _containerLevelSets.localPosition : Vector3.zero; }
		set
		{
			_containerLevelSets.localPosition = value;
			// Background icons move by backgroundParallaxAmount of the container offset, with z
			// forced to 20.
			_backgroundIcons.localPosition = (value * backgroundParallaxAmount).SetZ(20);
		}
	}
	
	public void SetContainerPosition(float pos)
	{
		// Sets only the target; Update eases toward it when no drag is active.
		_scrollTarget = pos;
	}
	
	/// <summary>
	/// Recomputes bounds with the new screen width. Only the trophy panel is re-placed here; sets
	/// keep their positions. The target and current x are then limited to the new -scrollMax.
	/// </summary>
	void HandleEventResolutionChanged(ApplicationController sender)
	{
		if (_trophies == null)
		{
			return;
		}
		
		_trophies.Resize();
		
		scrollMin = float.MaxValue;
		scrollMax = float.MinValue;
		
		float screenSize = (Camera.main.pixelWidth / ApplicationController.scale);
		float screenEdge = -(screenSize * 0.5f);
		
		scrollMin = -200;
		
		float cx = 0;
		
		foreach (ComponentLevelSet set in _lookupSets.Values)
		{
			scrollMax = Mathf.Max(scrollMax, cx + set.width + (screenEdge + kEdgeWidth));
			
			cx += set.width + set.spacing;
		}
		
		_trophies.transform.localPosition = new Vector3(cx, 0, 0);
		
		scrollMax = Mathf.Max(scrollMax, cx + _trophies.width);
		
		cx += _trophies.width + _trophies.spacing;
		
		_scrollTarget = Mathf.Max(_scrollTarget, -scrollMax);
		
		containerPosition = new Vector3(Mathf.Max(containerPosition.x, -scrollMax), containerPosition.y, containerPosition.z);
	}
}
