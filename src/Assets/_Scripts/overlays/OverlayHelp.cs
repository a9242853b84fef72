/*
 * Pages through the help entries of one group, fetched from CopyController. Three reusable page
 * views (previous, active, next) sit at multiples of kWidth inside a pages container that slides
 * horizontally. Prev/next presses, drags handled in LateUpdate, and the group tabs via ShowGroup
 * all lead to MoveToPage. MoveToPage saves the position to PlayerPrefs, recolours the page dots,
 * and either snaps or tweens the container. The shared _locked flag stops dragging while a move is
 * running; HandleMoveComplete or a forced move clears it.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class OverlayHelp : AbstractTransmissionOverlay {

	public const string OVERLAY = "Help";

	/// <summary>
	/// Distance between page slots: page i sits at x = i * kWidth, and the container at -i * kWidth
	/// shows it (page 2 → container x = -1368).
	/// </summary>
	public const float kWidth = 684;
	/// <summary>
	/// Half-width of the drag zone, equal to kWidth / 2; a pointer held outside -342..342 world
	/// units ends the drag.
	/// </summary>
	public const float kSpan = 342;

	public const string kGroupNetworks = "NETWORKS";
	public const string kGroupComponents = "COMPONENTS";

	public tk2dSpriteCollectionData collectionInstructions;

	private tk2dButton _buttonClose;
	private ComponentButton _buttonPrev;
	private ComponentButton _buttonNext;
	private ComponentButton _buttonNetworks;
	private ComponentButton _buttonGameplay;

	private tk2dSprite _spritePointer;

	private Transform _containerPages;
	private Transform _containerDots;

	private List<tk2dSprite> _dots;

	/// <summary>
	/// ShowGroup compares against this to skip re-showing the group already loaded.
	/// </summary>
	private string _currentGroup;

	private HelpVO[] _pages;
	private int _pageIndex;
	/// <summary>
	/// Set while a page or group move is in progress; LateUpdate drops drag input while it is true.
	/// </summary>
	private bool _locked;

	/// <summary>
	/// These three references are swapped by MoveToPage, so the view already seen beside the active
	/// one during a drag becomes the new active page.
	/// </summary>
	private ComponentHelpPage _activePage;
	private ComponentHelpPage _prevPage;
	private ComponentHelpPage _nextPage;

	/// <summary>
	/// Set only when opened with a ResultsVO; CloseHelp then reopens ResultsWeb with it instead of
	/// closing.
	/// </summary>
	private ResultsVO _result;

	private bool _mouseDown;
	private InputBuffer _mouseBuffer;

	/// <summary>
	/// Realtime of the last swipe-driven move; prev/next presses within 0.2 s of it are ignored.
	/// </summary>
	private float _swipeTime;

	public OverlayHelp () : base(OVERLAY) {

	}

	protected override void OnCreate() {
		_mouseDown = false;
		_mouseBuffer = new InputBuffer(8);

		_buttonClose = transform.FindChild("ButtonClose").GetComponent<tk2dButton>();
		_buttonPrev = transform.FindChild("ButtonPrev").GetComponent<ComponentButton>();
		_buttonNext = transform.FindChild("ButtonNext").GetComponent<ComponentButton>();
		_buttonNetworks = transform.FindChild("ButtonNetworks").GetComponent<ComponentButton>();
		_buttonGameplay = transform.FindChild("ButtonGameplay").GetComponent<ComponentButton>();

		_buttonPrev.Setup();
		_buttonNext.Setup();

		_spritePointer = transform.FindChild("SpritePointer").GetComponent<tk2dSprite>();

		_containerPages = transform.FindChild("ContainerPages");
		_containerDots = transform.FindChild("ContainerDots");

		_dots = new List<tk2dSprite>();

		_buttonClose.ButtonPressedEvent += HandleClose;
		_buttonNext.ButtonPressedEvent += HandleNext;
		_buttonPrev.ButtonPressedEvent += HandlePrev;
		_buttonGameplay.ButtonPressedEvent += HandleComponents;
		_buttonNetworks.ButtonPressedEvent += HandleNetworks;

		// All three views come from the same prefab; MoveToPage later positions them and fills
		// them with content.
		_activePage = UtilsGeneric.InstantiateResource<ComponentHelpPage>("Prefabs/View/Components/PrefabHelpPage");
		_nextPage = UtilsGeneric.InstantiateResource<ComponentHelpPage>("Prefabs/View/Components/PrefabHelpPage");
		_prevPage = UtilsGeneric.InstantiateResource<ComponentHelpPage>("Prefabs/View/Components/PrefabHelpPage");

		_activePage.transform.parent = _containerPages;
		_nextPage.transform.parent = _containerPages;
		_prevPage.transform.parent = _containerPages;

		base.OnCreate();
	}

	void OnDestroy() {
		_buttonClose.ButtonPressedEvent -= HandleClose;
		_buttonNext.ButtonPressedEvent -= HandleNext;
		_buttonPrev.ButtonPressedEvent -= HandlePrev;
		_buttonGameplay.ButtonPressedEvent -= HandleComponents;
		_buttonNetworks.ButtonPressedEvent -= HandleNetworks;

		_buttonClose = null;
		_buttonNext = null;
		_buttonPrev = null;
		_buttonGameplay = null;
		_buttonNetworks = null;

		_spritePointer = null;

		_containerPages = null;
		_containerDots = null;

		_dots = null;
		_pages = null;

		_activePage = null;
		_prevPage = null;
		_nextPage = null;

		_result = null;

		// Runs after every reference has been dropped, so the assets they used can be released.
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// The data decides the starting page. A string opens that group at page 0. A ResultsVO or
	/// LevelVO opens its level's help group and page, or the last saved position when helpPage is
	/// -1. Anything else, including null from the options overlay, resumes the saved position. If
	/// the requested group is already loaded, ShowGroup returns early and the current page is kept.
	/// </summary>
	protected override void OnShowStart (object data) {
		if(data is string) {
			ShowGroup(data as string, true);
		} else if(data is ResultsVO) {
			_result = data as ResultsVO;
			
			if(_result.level.helpPage == -1) {
				LoadLastPage();
			} else {
				ShowGroup(_result.level.helpGroup, true, _result.level.helpPage);
			}
		} else if(data is LevelVO) {
			LevelVO levelVO = data as LevelVO;
			
			if(levelVO.helpPage == -1) {
				LoadLastPage();
			} else {
				ShowGroup(levelVO.helpGroup, true, levelVO.helpPage);
			}
		} else {
			LoadLastPage();
		}

		base.OnShowStart(data);
	}

	void LateUpdate() {
		// Dragging is disabled on the web platform.
		if(_locked || ApplicationController.platform == Platform.Web) {
			_mouseDown = false;
			return;
		}

		if(Input.GetMouseButton(0)) {
			Vector2 mousePosition = Input.touchCount > 0 ? Input.touches[0].position : (Vector2)Input.mousePosition;
			// The z component is the camera's distance to the world z = 0 plane, so the point
			// lands on that plane.
			Vector3 worldPoint = Camera.main.ScreenToWorldPoint(new Vector3(mousePosition.x, mousePosition.y, -Camera.main.transform.position.z));

			// Drags count only inside the ±kSpan strip; leaving it is treated as a release.
			if(worldPoint.x >= -kSpan && worldPoint.x <= kSpan) {
				if(!_mouseDown) {
					_mouseDown = true;
					_mouseBuffer.Clear();
				}

				_mouseBuffer.Capture(worldPoint);

				// The container follows the horizontal change between the two latest samples.
				Vector3 dir = _mouseBuffer.current - _mouseBuffer.last;

				Vector3 pos = _containerPages.localPosition;
				pos.x += dir.x;
				_containerPages.localPosition = pos;
			} else if(_mouseDown) {
				HandleMouseUp();
			}
		} else if(_mouseDown){
			HandleMouseUp();
		}
	}

	private void HandleMouseUp() {
		int dir = 0;

		// Finds the page the container is nearest to, e.g. x = -900 → 900 / 684 ≈ 1.32 → page 1.
		int index = Mathf.RoundToInt(-_containerPages.localPosition.x / kWidth);

		// If the drag never left the current page, a flick decides: a sample above 20 goes back,
		// below -20 goes forward, otherwise it stays. A drag onto another page moves one page
		// toward it.
		if(index == _pageIndex) {
			float vel = _mouseBuffer.SampleX(4);
			dir = vel > 20 ? -1 : vel < -20 ? 1 : 0;
		} else {
			dir = index - _pageIndex > 0 ? 1 : index - _pageIndex < 0 ? -1 : 0;
		}

		// Never moves more than one page; clamped to the group's bounds.
		index = Mathf.Clamp(_pageIndex + dir, 0, _pages.Length - 1);

		if(dir != 0) {
			MenuAudio.instance.PlaySwipe();
		}

		// Uses a non-forced move even when dir is 0, so the container tweens back to the current
		// page.
		MoveToPage(index, dir, false, true);
		_mouseDown = false;
		_mouseBuffer.Clear();
	}

	/// <summary>
	/// Reads the group and page that MoveToPage stores; falls back to COMPONENTS page 0.
	/// </summary>
	void LoadLastPage() {
		if(PlayerPrefs.HasKey("keyHelpGroup")) {
			ShowGroup(PlayerPrefs.GetString("keyHelpGroup"), true, PlayerPrefs.GetInt("keyHelpPage"));
		} else {
			ShowGroup(kGroupComponents, true, 0);
		}
	}

	private void ShowGroup(string groupName, bool forceMove = false, int page = 0) {
		if(groupName == _currentGroup) {
			return;
		}

		_currentGroup = groupName;
		_pages = CopyController.GetHelpForGroup(_currentGroup);

		foreach (tk2dSprite dot in _dots) {
			Destroy(dot.gameObject);
		}
		_dots.Clear();

		// Dots are rebuilt for the new group, 14 units apart.
		float spacing = 14;
		int len = 0;
		for (int i = 0, l = _pages.Length; i < l; i++) {
			tk2dSprite dot = UtilsGeneric.InstantiateResource<tk2dSprite>("Prefabs/View/Components/PrefabPageDot");
			dot.transform.parent = _containerDots;
			dot.transform.localPosition = new Vector3(i * spacing, 0, 0);

			_dots.Add(dot);

			len = i+1;
		}

		// Centres the dot row; with 5 pages the offset is -(4 * 14) / 2 = -28, so the dots span
		// -28..28.
		_containerDots.transform.localPosition = new Vector3((len-1) * spacing * -0.5f, _containerDots.transform.localPosition.y, -1f);

		Vector3 pointerPos = _spritePointer.transform.localPosition;

		// The pointer goes under the tab of the shown group; it snaps when forceMove is set and
		// tweens over 0.2 s otherwise.
		pointerPos.x = groupName == kGroupComponents ? _buttonGameplay.transform.localPosition.x : _buttonNetworks.transform.localPosition.x;

		if(forceMove) {
			_spritePointer.transform.localPosition = pointerPos;
		} else {
			HOTween.Kill(_spritePointer.transform);
			HOTween.To(_spritePointer.transform, 0.2f, new TweenParms().Prop("localPosition", pointerPos).Ease(EaseType.EaseInOutQuad));
		}

		// The current group's tab is disabled so it can't be pressed again, and it is marked as
		// active.
		_buttonGameplay.enabled = (groupName != kGroupComponents);
		_buttonNetworks.enabled = (groupName != kGroupNetworks);

		_buttonGameplay.ToggleActive(!_buttonGameplay.enabled, !forceMove);
		_buttonNetworks.ToggleActive(!_buttonNetworks.enabled, !forceMove);

		_mouseDown = false;

		// A forced move snaps to the page and clears _locked.
		MoveToPage(page, 0, true);
	}

	/// <summary>
	/// index must lie within _pages, since _pages[index] is read in both branches. Page analytics
	/// fire only when the index changes or the move is forced, but the position is saved on every
	/// call.
	/// </summary>
	private void MoveToPage(int index, int dir, bool force = false, bool swipe = false) {
		int prevIndex = _pageIndex;

		_pageIndex = index;

		if(prevIndex != _pageIndex || force) {
			AnalyticsController.TrackPage("Help - " + _currentGroup + " " + _pageIndex);
		}

		PlayerPrefs.SetString("keyHelpGroup", _currentGroup);
		PlayerPrefs.SetInt("keyHelpPage", _pageIndex);

		for (int i = 0, l = _dots.Count; i < l; i++) {
			tk2dSprite dot = _dots[i];
			
			dot.color = i == _pageIndex ? ComponentButton.kColorDown : ComponentButton.kColorInactive;
		}

		_buttonPrev.enabled = _pageIndex > 0;
		// The arrows are enabled only where a neighbour page exists.
		_buttonNext.enabled = _pageIndex < _pages.Length - 1;

		// Forced: snap the container (z -5) and the three views to their slots, fill them (null
		// past either end), set arrow alpha directly, and unlock.
		if(force) {
			_containerPages.transform.localPosition = new Vector3(_pageIndex * -kWidth, 0, -5);

			_activePage.transform.localPosition = new Vector3(_pageIndex * kWidth, 0, 0);
			_nextPage.transform.localPosition = new Vector3((_pageIndex+1) * kWidth, 0, 0);
			_prevPage.transform.localPosition = new Vector3((_pageIndex-1) * kWidth, 0, 0);

			_activePage.Setup(_pages[index]);
			_nextPage.Setup(index + 1 < _pages.Length ? _pages[index + 1] : null);
			_prevPage.Setup((index - 1) >= 0 ? _pages[index - 1] : null);

			_buttonNext.buttonAlpha = _buttonNext.enabled ? 1 : 0;
			_buttonPrev.buttonAlpha = _buttonPrev.enabled ? 1 : 0;

			_locked = false;
		} else {
			// Animated moves stay locked until the 0.3 s tween calls HandleMoveComplete.
			_locked = true;

			Vector3 pos = _containerPages.localPosition;
			pos.x = _pageIndex * -kWidth;
			HOTween.Kill(_containerPages);
			HOTween.To(_containerPages, 0.3f, new TweenParms().Prop("localPosition", pos).Ease(swipe ? EaseType.EaseOutQuad : EaseType.EaseInOutQuad).OnComplete(HandleMoveComplete));

			// Going forward, the old next view becomes active and the old previous view is
			// recycled as the new next; going back is the mirror case.
			if(dir == 1) {
				ComponentHelpPage temp = _prevPage;
				_prevPage = _activePage;
				_activePage = _nextPage;
				_nextPage = temp;
			} else if(dir == -1) {
				ComponentHelpPage temp = _nextPage;
				_nextPage = _activePage;
				_activePage = _prevPage;
				_prevPage = temp;
			}

			// Moving from page 1 to 2 puts the active view at x 1368, the previous at 684 and the
			// next at 2052.
			_activePage.transform.localPosition = new Vector3(_pageIndex * kWidth, 0, 0);
			_prevPage.transform.localPosition = new Vector3((_pageIndex-1) * kWidth, 0, 0);
			_nextPage.transform.localPosition = new Vector3((_pageIndex+1) * kWidth, 0, 0);

			_activePage.Setup(_pages[index]);
			_nextPage.Setup(index + 1 < _pages.Length ? _pages[index + 1] : null);
			_prevPage.Setup((index - 1) >= 0 ? _pages[index - 1] : null);

			HOTween.Kill(_buttonNext);
			HOTween.Kill(_buttonPrev);
			// The arrows fade in or out over 0.3 s to match their enabled state.
			HOTween.To(_buttonNext, 0.3f, new TweenParms().Prop("buttonAlpha", _buttonNext.enabled ? 1 : 0).Ease(_buttonNext.enabled ? EaseType.EaseOutQuad : EaseType.EaseInQuad));
			HOTween.To(_buttonPrev, 0.3f, new TweenParms().Prop("buttonAlpha", _buttonPrev.enabled ? 1 : 0).Ease(_buttonPrev.enabled ? EaseType.EaseOutQuad : EaseType.EaseInQuad));
		}

		if(swipe) {
			_swipeTime = Time.realtimeSinceStartup;
		}
	}

	/// <summary>
	/// Opened from results: asks for the ResultsWeb overlay with the stored result. Otherwise it
	/// re-tracks the current location and closes.
	/// </summary>
	public void CloseHelp() {
		if(_result != null) {
			_controller.RequestOverlayOpen("ResultsWeb", _result, this);
		} else {
			// Break tracking
			if(_controller.currentLocation is ViewGame) {
				(_controller.currentLocation as ViewGame).TrackLocation();
			} else {
				AnalyticsController.TrackPage(_controller.currentLocation.viewName);
			}
			close();
		}
	}

	void HandleMoveComplete () {
		_locked = false;
	}

	/// <summary>
	/// Ignored while hiding or not yet shown.
	/// </summary>
	void HandleClose (tk2dButton source) {
		if(IsHiding || !IsShowing) {
			return;
		}

		CloseHelp();
	}

	protected override void OnTapOutside () {
		if(IsHiding || !IsShowing) {
			return;
		}

		CloseHelp();
	}

	void HandleNetworks (tk2dButton source) {
		if(IsHiding || !IsShowing) {
			return;
		}

		// Locks dragging before switching groups; the forced move in ShowGroup unlocks it.
		_locked = true;
		ShowGroup(kGroupNetworks);
	}
	
	void HandleComponents (tk2dButton source) {
		if(IsHiding || !IsShowing) {
			return;
		}

		_locked = true;
		ShowGroup(kGroupComponents);
	}
	
	/// <summary>
	/// The index is clamped at 0, then the move is animated backwards.
	/// </summary>
	void HandlePrev (tk2dButton source) {
		if((Time.realtimeSinceStartup - _swipeTime) < 0.2f || IsHiding || !IsShowing) {
			return;
		}

		_locked = true;
		int index = _pageIndex - 1;
		if(index < 0) {
			index = 0;
		}
		MoveToPage(index, -1);
	}
	
	/// <summary>
	/// The index is clamped to the last page, then the move is animated forwards.
	/// </summary>
	void HandleNext (tk2dButton source) {
		if((Time.realtimeSinceStartup - _swipeTime) < 0.2f || IsHiding || !IsShowing) {
			return;
		}

		_locked = true;
		int index = _pageIndex + 1;
		if(index >= _pages.Length) {
			index = _pages.Length - 1;
		}
		MoveToPage(index, 1);
	}
}
