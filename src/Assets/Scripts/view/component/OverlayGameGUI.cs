/*
 * Runs the in-game overlay with menu, help and replay buttons and a row of signal icons. On show
 * it waits a few frames, finds the scene's GameDisplay and GameEngine, subscribes to the engine's
 * signal events, and only then reports the show as complete. Icons are added leftward as non-cell
 * signals are created and removed newest first. On hide it fades the buttons and icons in a
 * staggered order and completes after GetFadeTime, unless the controller is going to "GameReload".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class OverlayGameGUI : AbstractOverlayView
{
    public const string OVERLAY = "GameGUI";

    private GameEngine _engine;
    private GameDisplay _display;
    private LevelVO _level;
    private bool _maxSignals;


    private Transform _containerSignals;
    private tk2dButton _buttonMenu;
    private tk2dButton _buttonHelp;
    private tk2dButton _buttonReplay;
    private List<ComponentSignalIcon> _signalIcons;
    
    public OverlayGameGUI() : base(OVERLAY)
    {
    }

    public tk2dButton buttonMenu
    {
        get { return _buttonMenu; }
    }

    public tk2dButton buttonHelp
    {
        get { return _buttonHelp; }
    }

    public float GetFadeTime()
    {
        // The 0.5 s base matches the slowest button fade (0.2 s delay plus 0.3 s tween), and each
        // icon adds 0.1 s of stagger; with 3 icons this gives 0.5 + 0.3 = 0.8 s.
        return 0.5f + _signalIcons.Count * 0.1f;
    }

    protected override void OnCreate()
    {
        base.OnCreate();
        
        _signalIcons = new List<ComponentSignalIcon>();

        // The overlay survives scene loads, so the display and engine are looked up on each show
        // rather than here.
        DontDestroyOnLoad(gameObject);

        Transform containerMenu = transform.FindChild("Anchor (UpperLeft)");
        _containerSignals = transform.FindChild("Anchor (UpperRight)");
        _buttonMenu = containerMenu.FindChild("ButtonMenu").GetComponent<tk2dButton>();
        _buttonHelp = containerMenu.FindChild("ButtonHelp").GetComponent<tk2dButton>();
        _buttonReplay = containerMenu.FindChild("ButtonReplay").GetComponent<tk2dButton>();

        _buttonMenu.ButtonPressedEvent += HandleMenuPressed;
        _buttonReplay.ButtonPressedEvent += HandleReplayPressed;
        _buttonHelp.ButtonPressedEvent += HandleHelpPressed;

        // Buttons and anchors are bound to the main camera so that hit tests and screen-corner
        // placement use it.
        _buttonMenu.viewCamera = Camera.main;
        _buttonHelp.viewCamera = Camera.main;
        _buttonReplay.viewCamera = Camera.main;

        _containerSignals.GetComponent<tk2dCameraAnchor>().AnchorCamera = Camera.main;
        containerMenu.GetComponent<tk2dCameraAnchor>().AnchorCamera = Camera.main;
    }

    protected override void OnShowStart(object data)
    {
        _level = data as LevelVO;

        StartCoroutine(RoutineShow());
    }

    private IEnumerator RoutineShow()
    {
        // Three empty yields put off the lookups by three frames; until then _engine is null, so
        // IsHitBlocked rejects every press.
        yield return null;
        yield return null;
        yield return null;

        _display = FindObjectOfType<GameDisplay>();
        _engine = FindObjectOfType<GameEngine>();
        // These handlers are detached only in OnDestroy.
        _engine.EventSignalCreated += HandleEventSignalCreated;
        _engine.EventSignalRemoved += HandleEventSignalRemoved;

        OnShowComplete();

        // done
    }

    protected void Update()
    {
        if(!IsHiding && IsShowing && _display != null)
        {
            // Buttons are disabled while the display is locked, but only while fully shown; during
            // hiding their state is left as it was.
            _buttonHelp.enabled = !_display.IsLocked;
            _buttonMenu.enabled = !_display.IsLocked;
            _buttonReplay.enabled = !_display.IsLocked;
        }
    }

    private void HandleEventSignalCreated(GameEngine sender, Signal signal)
    {
        // Cell signals get no icon, and the remove handler skips them too, so the icon count
        // tracks only non-cell signals.
        if (signal.type == SignalType.Cell)
        {
            // no cell indication
            return;
        }

        // figure out where they need to go

        int index = _signalIcons.Count;

        ComponentSignalIcon icon = UtilsGeneric.InstantiateResource<ComponentSignalIcon>("Prefabs/View/Components/PrefabSignalIcon");
        icon.transform.parent = _containerSignals;
        // Icons step 20 units left from the upper-right anchor: index 0 sits at x = -15 and index
        // 2 at x = -55.
        icon.transform.localPosition = new Vector3(-15 + index * -20, -30, -5);
        icon.Show();

        _signalIcons.Add(icon);
    }

    private void HandleEventSignalRemoved(GameEngine sender, Signal signal)
    {
        if (signal.type == SignalType.Cell || _signalIcons.Count == 0) return;

        // The newest icon is removed whatever signal was removed, since the icons carry no
        // per-signal data.
        ComponentSignalIcon icon = _signalIcons[_signalIcons.Count - 1];
        _signalIcons.Remove(icon);

        icon.Hide(0, true);
    }

    protected override void OnHideStart()
    {
        // A reload skips the fade and completes at once.
        if(_controller.targetLocation == "GameReload")
        {
            // NOTE: allow for reloading without the fade
            OnHideComplete();
            return;
        }

        tk2dSprite spriteMenu = _buttonMenu.GetComponent<tk2dSprite>();
        tk2dSprite spriteReplay = _buttonReplay.GetComponent<tk2dSprite>();
        tk2dSprite spriteHelp = _buttonHelp.GetComponent<tk2dSprite>();

        // Earlier tweens on the sprites are stopped first so they cannot conflict with the new
        // fade.
        HOTween.Kill(spriteMenu);
        HOTween.Kill(spriteReplay);
        HOTween.Kill(spriteHelp);
        HOTween.To(spriteMenu, 0.3f, new TweenParms().Prop("color", UtilsColor.SetAlpha(spriteMenu.color, 0f)).Ease(EaseType.EaseInQuad));
        HOTween.To(spriteHelp, 0.3f, new TweenParms().Prop("color", UtilsColor.SetAlpha(spriteHelp.color, 0f)).Ease(EaseType.EaseInQuad).Delay(0.1f));
        HOTween.To(spriteReplay, 0.3f, new TweenParms().Prop("color", UtilsColor.SetAlpha(spriteReplay.color, 0f)).Ease(EaseType.EaseInQuad).Delay(0.2f));

        // Icons are hidden newest first with a rising delay: for 3 icons, index 2 starts at 0 s,
        // index 1 at 0.1 s and index 0 at 0.2 s. They are not removed from the list.
        int ii = _signalIcons.Count - 1;
        int jj = 0;
        while(ii >= 0)
        {
            ComponentSignalIcon icon = _signalIcons[ii];

            icon.Hide(jj * 0.1f, false);

            ii--;
            jj++;
        }

        // OnHideComplete is called by name once the full staggered fade has had time to finish.
        Invoke("OnHideComplete", GetFadeTime());
    }

    protected void OnDestroy()
    {
        // _engine is still null if the overlay is destroyed before RoutineShow reaches its
        // lookups.
        if (_engine != null)
        {
            _engine.EventSignalCreated -= HandleEventSignalCreated;
            _engine.EventSignalRemoved -= HandleEventSignalRemoved;
        }

        _engine = null;
    }

    // HANDLERS

    private void HandleMenuPressed(tk2dButton source)
    {
        if(!IsHitBlocked)
        {
            RequestOverlayOpen("ResultsWeb", _level, false);
        }
    }

    private void HandleNextPressed(tk2dButton source)
    {
        if(!IsHitBlocked)
        {
            // used to fake a game complete event
            FindObjectOfType<ViewGame>().FakeComplete();
        }
    }

    private void HandleReplayPressed(tk2dButton source)
    {
        if(!IsHitBlocked)
        {
            ViewGame vg = FindObjectOfType<ViewGame>();

            if (vg != null) vg.ResetLevel();
        }
    }

    private void HandleHelpPressed(tk2dButton source)
    {
        if(!IsHitBlocked)
        {
            RequestOverlayOpen("Help", _level, false);
        }
    }

    private bool IsHitBlocked
    {
        get
        {
            // A press is blocked if the overlay is not fully shown, is hiding, has no engine yet,
            // or the engine reports the level complete.
            if (!IsShowing || IsHiding || _engine == null || _engine.IsComplete) return true;

            return false;
        }
    }
}
