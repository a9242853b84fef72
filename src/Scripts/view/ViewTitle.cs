/*
 * Drives the title screen. OnCreate finds the child anchors, buttons and sprites and wires the
 * button handlers. OnShowStart either completes at once or, when returning from LevelSelect, runs
 * RoutineShow to fade elements in; OnShowComplete then unlocks input and brings in the config
 * banner. Shared flags gate input: _locked blocks Escape during transitions, and _showComplete
 * together with IsShowing/IsHiding blocks every button handler until the screen is fully shown.
 * When leaving for LevelSelect, OnHideStart fades the corner elements and RoutineHide hands the
 * centre container to ContainerLevelSets, deferring destruction through _loadingLevelSelect.
 */
using UnityEngine;
using Holoville.HOTween;

public class ViewTitle : AbstractLocationView
{
    /*****************************************************************************************************/

    public const string LOCATION = "Title";

    // Editor supplied realtime gradient inputs
    public Color backgroundColor1;
    /// <summary>
    /// Passed with backgroundColor1 to BackgroundRenderer.SetColors in OnShowStart each time the
    /// screen starts showing.
    /// </summary>
    public Color backgroundColor2;

    // vars
    private bool _loadingLevelSelect = false;

    /// <summary>
    /// Button and sprite references are resolved by child name in OnCreate, so renaming a child
    /// object in the scene breaks these lookups.
    /// </summary>
    private tk2dButton _buttonAbout;
    private tk2dButton _buttonPuzzles;
    private tk2dButton _buttonGooglePlay;
    private tk2dButton _buttonAppStore;
    private tk2dButton _buttonOptions;
    private tk2dButton _buttonAchievements;
    private tk2dSprite _spriteOptions;
    private tk2dSprite _spriteAppStore;
    private tk2dSprite _spriteGooglePlay;
    private tk2dSprite _spriteSM;
    private tk2dSprite _spriteAchievements;

    /// <summary>
    /// Replaced in OnCreate by the object tagged Intro2 when arriving from Level; the hide
    /// transition stops particles under whichever object it holds.
    /// </summary>
    private Transform _containerLogo;
    private Transform _containerCentre;

    /// <summary>
    /// Kept inactive until ShowBanner runs after the config is loaded and the banner flag is set.
    /// </summary>
    private tk2dSprite _containerBanner;
    private Collider _colliderSettings;
    private tk2dTextMesh _textBanner;

    /// <summary>
    /// Set only in OnShowComplete; until then Update ignores the settings gesture and every button
    /// handler returns early.
    /// </summary>
    private bool _showComplete = false;
    /// <summary>
    /// True from OnShowStart until OnShowComplete, and again after Puzzles is pressed, so Escape
    /// cannot quit or close overlays mid-transition.
    /// </summary>
    private bool _locked = false;

    // Specific settings button timings
    private bool _mouseDown = false;
    /// <summary>
    /// Realtime at which the current press on the settings collider began; cleared back to 0
    /// whenever the gesture resets.
    /// </summary>
    private float _mouseTime = 0;
    /// <summary>
    /// 0 means waiting for a long hold, 1 means a long hold succeeded and a short tap is expected
    /// next.
    /// </summary>
    private int _mouseStage = 0;

    /*****************************************************************************************************/
    // constructor
    public ViewTitle() : base(LOCATION)
    {
    }

    /*****************************************************************************************************/

    protected void Update()
    {
        // Escape key
        if (Input.GetKeyUp(KeyCode.Escape) && IsShowing && !IsHiding && !_locked)
        {
            // Escape first closes any open overlays; the app quits only when none are showing.
            if (_controller.showingOverlays.Length > 0)
            {
                _controller.RequestOverlayCloseAll();
            }
            else
            {
                Application.Quit();
            }
        }

        // Ignore other clicks
        if (IsHiding || !IsShowing || !_showComplete)
        {
            // Escape is handled above this guard, so it still works before the show completes as
            // long as _locked is false.
            return;
        }

        // Validate cheat sequence
        if (Input.GetMouseButton(0))
        {
            // The settings gesture has no button of its own; it is detected by raycasting the
            // pointer against the settings collider every frame the button is held.
            Ray ray = UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (_colliderSettings.Raycast(ray, out hit, float.MaxValue))
            {
                // _mouseTime is captured only on the first frame of a press, so it marks when the
                // hold began rather than the latest frame.
                if (_mouseDown == false)
                {
                    // Save down time
                    _mouseTime = Time.realtimeSinceStartup;
                }
                _mouseDown = true;
            }
            else
            {
                // Dragging off the collider while held cancels the press, so the release that
                // follows is ignored.
                _mouseDown = false;
            }
        }
        else if (_mouseDown)
        {
            // Example: hold 5.5s and release, so stage becomes 1 and _mouseTime is kept; a new
            // press resets _mouseTime, and releasing within 6s opens Settings. A second hold
            // longer than 6s falls to the reset branch instead.
            if (_mouseStage == 0 && Time.realtimeSinceStartup - _mouseTime >= 5)
            {
                _mouseStage = 1;
            }
            else if (_mouseStage == 1 && Time.realtimeSinceStartup - _mouseTime <= 6)
            {
                RequestOverlayOpen("Settings");
                _mouseStage = 0;
                _mouseTime = 0;
            }
            else
            {
                _mouseStage = 0;
                _mouseTime = 0;
            }
            _mouseDown = false;
        }
    }

    /*****************************************************************************************************/

    protected override void OnCreate()
    {
        // Base setup runs first so the inherited _controller is available for the lastLocation
        // check below.
        base.OnCreate();

        // Anchors
        tk2dCameraAnchor anchorUpperRight = transform.FindChild("Anchor (UpperRight)").GetComponent<tk2dCameraAnchor>();
        tk2dCameraAnchor anchorUpperLeft = transform.FindChild("Anchor (UpperLeft)").GetComponent<tk2dCameraAnchor>();
        tk2dCameraAnchor anchorLowerCenter = transform.FindChild("Anchor (LowerCenter)").GetComponent<tk2dCameraAnchor>();
        // Each anchor is bound to the main camera so the corner groups follow that camera's edges.
        anchorUpperRight.AnchorCamera = UnityEngine.Camera.main;
        anchorUpperLeft.AnchorCamera = UnityEngine.Camera.main;
        anchorLowerCenter.AnchorCamera = UnityEngine.Camera.main;

        // Cache
        _containerCentre = transform.FindChild("ContainerCentre");
        _containerLogo = _containerCentre.FindChild("SpriteLogo");
        _containerBanner = anchorUpperRight.transform.FindChild("CornerBanner").GetComponent<tk2dSprite>();
        _textBanner = _containerBanner.transform.FindChild("TextBanner").GetComponent<tk2dTextMesh>();

        // Only the collider is kept, because the settings control is driven by the raycast gesture
        // in Update, not by a button event.
        _colliderSettings = anchorUpperLeft.transform.FindChild("ButtonSettings").collider;
        _buttonOptions = anchorUpperLeft.transform.FindChild("ButtonOptions").GetComponent<tk2dButton>();
        _buttonAchievements = anchorUpperLeft.transform.FindChild("ButtonAchievements").GetComponent<tk2dButton>();

        _buttonPuzzles = _containerCentre.FindChild("ButtonPuzzles").GetComponent<tk2dButton>();
        _buttonAbout = _containerCentre.FindChild("ButtonAbout").GetComponent<tk2dButton>();
        _buttonGooglePlay = anchorLowerCenter.transform.FindChild("ButtonGooglePlay").GetComponent<tk2dButton>();
        _buttonAppStore = anchorLowerCenter.transform.FindChild("ButtonAppStore").GetComponent<tk2dButton>();

        // Flag to
        _buttonPuzzles.enabled = false;

        // Starts hidden; nothing shown here reactivates it.
        _buttonAchievements.gameObject.SetActive(false);
        _buttonAchievements.GetComponent<ComponentButton>().Setup();

        _spriteAchievements = _buttonAchievements.GetComponent<tk2dSprite>();
        _spriteOptions = _buttonOptions.GetComponent<tk2dSprite>();
        _spriteAppStore = _buttonAppStore.GetComponent<tk2dSprite>();
        _spriteGooglePlay = _buttonGooglePlay.GetComponent<tk2dSprite>();
        _spriteSM = anchorUpperRight.transform.FindChild("SpriteSM").GetComponent<tk2dSprite>();

        tk2dSprite spriteButton = _buttonPuzzles.transform.FindChild("Sprite").GetComponent<tk2dSprite>();
        // Shows the continue label once shape 1 has been seen, otherwise the start label.
        spriteButton.SetSprite(PlayerController.HasSeenShape(1) ? "BtnContinue" : "BtnStart");

        // Listeners
        _buttonPuzzles.ButtonPressedEvent += (HandlePuzzles);
        _buttonAbout.ButtonPressedEvent += (HandleAbout);
        _buttonGooglePlay.ButtonPressedEvent += (HandleGooglePlay);
        _buttonAppStore.ButtonPressedEvent += (HandleAppStore);
        _buttonOptions.ButtonPressedEvent += (HandleOptions);
        _buttonAchievements.ButtonPressedEvent += (HandleAchievements);
        _containerBanner.GetComponent<tk2dButton>().ButtonPressedEvent += (HandleBannerPressed);

        // Update particles if coming from the only other state using the logo
        if(_controller.lastLocation == "Level")
        {
            // Coming back from Level, an existing logo object tagged Intro2 replaces the built-in
            // one, and it is reparented under the centre container so it moves with it.
            _containerLogo.gameObject.SetActive(false);
            _containerLogo = GameObject.FindGameObjectWithTag("Intro2").transform;
            _containerLogo.parent = _containerCentre;
            // Invoke looks the method up by name, so renaming MoveLogoLayer silently stops the
            // layer change two seconds later.
            Invoke("MoveLogoLayer", 2);
        }
    }

    protected override void OnShowStart(System.Object data)
    {
        _locked = true;

        // Analytics
        AnalyticsController.TrackPage(LOCATION);

        // Restore background renderer if transitioning from game
        BackgroundRenderer bg = FindObjectOfType<BackgroundRenderer>();
        // Assumes a BackgroundRenderer exists in the scene; without one bg is null and this call
        // throws.
        bg.Activate();
        
        bg.SetColors(backgroundColor1, backgroundColor2, _controller.lastLocation == "Startup");

        // Social buttons
        _buttonGooglePlay.gameObject.SetActive(ApplicationDefs.CONFIG_APPS_ENABLED && ApplicationController.platform == Platform.Web);
        _buttonAppStore.gameObject.SetActive(ApplicationDefs.CONFIG_APPS_ENABLED && ApplicationController.platform == Platform.Web);
        _containerBanner.gameObject.SetActive(false);

        // Instant reveal if we are not trasitioning from level select
        if (_controller.lastLocation != "LevelSelect")
        {
            _spriteAchievements.color = _spriteAchievements.color.SetAlpha(1f);
            // Achievements are connected after a short delay, 1s here and 1.5s on the animated
            // path.
            Invoke("ConnectAchievements", 1f);
            MenuAudio.instance.FadeTitleIn(-1f, false);
            // Returns from anywhere but LevelSelect skip the animation and complete within
            // OnShowStart itself.
            OnShowComplete();
        }
        else
        {
            Invoke("ConnectAchievements", 1.5f);
            // On this path data must be a boxed float; a null or any other type makes this cast
            // throw.
            float showTime = (float)data;
            StartCoroutine(RoutineShow(showTime));
        }
    }

    protected override void OnShowComplete()
    {
        base.OnShowComplete();

        // After the slide-in from LevelSelect, the centre container is taken back from
        // ContainerLevelSets and the leftover level select view is destroyed.
        if(_controller.lastLocation == "LevelSelect")
        {
            _containerCentre.parent = transform;
            Destroy(FindObjectOfType<ViewLevelSelect>().gameObject);
        }

        _locked = false;

        _showComplete = true;
        // The Puzzles button was disabled in OnCreate and is only enabled here.
        _buttonPuzzles.enabled = true;

        // Required to ensure that when attempting to reset controller to title (which can undo movement to end of tunnel
        // After game complete
        IntroAudio.instance.UnloadAssets();
        MenuAudio.instance.UnloadMenuLoops();

        // Show banner
        if(ApplicationController.IsConfigLoaded == false)
        {
            // Attempt to retry early on if it failed
            ApplicationController.EventConfigLoaded += (HandleEventConfigLoaded);
            ApplicationController.LoadConfig();
        }
        else if(ApplicationDefs.CONFIG_BANNER_ENABLED)
        {
            ShowBanner();
        }
    }

    protected void OnDestroy()
    {
        // The event is reached through the type, so this view must remove its handler before it is
        // destroyed or the event keeps calling into it.
        ApplicationController.EventConfigLoaded -= (HandleEventConfigLoaded);
    }

    public override void DestroyView ()
    {
        // If transitioning to another title style screen, kill this version in favour of the new title
        // Set a flag
        if (_loadingLevelSelect == false)
        {
            // While a LevelSelect transition is pending, destruction is deferred; RoutineHide
            // clears the flag and calls this method again once the centre container is done.
            base.DestroyView();
        }
    }

    protected override void OnHideStart()
    {
        if (_controller.targetLocation == "LevelSelect")
        {
            _loadingLevelSelect = true;
            // Logo particles are stopped so they do not keep emitting while the logo moves with
            // the level select content.
            ParticleSystem[] particles = _containerLogo.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0, l = particles.Length; i < l; ++i)
            {
                particles[i].Stop();
            }
            // Each target's running tweens are killed before fading out, so a fade-in still in
            // progress cannot fight the fade to zero.
            HOTween.Kill(_spriteSM);
            HOTween.To(_spriteSM, 0.3f, new TweenParms().Prop("color", _spriteSM.color.SetAlpha(0f))
                                                         .Ease(EaseType.EaseInQuad));
            HOTween.Kill(_spriteAchievements);
            HOTween.To(_spriteAchievements, 0.3f, new TweenParms().Prop("color", _spriteAchievements.color.SetAlpha(0f))
                                                         .Ease(EaseType.EaseInQuad));
            if (_spriteGooglePlay.gameObject.activeInHierarchy)
            {
                HOTween.Kill(_spriteGooglePlay);
                HOTween.Kill(_spriteAppStore);
                HOTween.To(_spriteGooglePlay, 0.3f, new TweenParms().Prop("color", _spriteGooglePlay.color.SetAlpha(0f))
                                                                    .Ease(EaseType.EaseInQuad));
                HOTween.To(_spriteAppStore, 0.3f, new TweenParms().Prop("color", _spriteAppStore.color.SetAlpha(0f))
                                                                  .Ease(EaseType.EaseInQuad));
            }
            if(_containerBanner.gameObject.activeInHierarchy)
            {
                HOTween.Kill(_containerBanner);
                HOTween.Kill(_textBanner);
                HOTween.To(_containerBanner, 0.3f, new TweenParms().Prop("color", _containerBanner.color.SetAlpha(0f))
                                                                   .Ease(EaseType.EaseInQuad));
                
                HOTween.To(_textBanner, 0.3f, new TweenParms().Prop("color", _textBanner.color.SetAlpha(0f))
                    .Ease(EaseType.EaseInQuad).OnUpdate(_textBanner.Commit));
            }

            // Kick off sequence
            StartCoroutine(RoutineHide());
        }
        else
        {
            //  to music off
            MenuAudio.instance.FadeTitleOut(-1f);
            // Complete immediately
            OnHideComplete();
        }
    }

    /*****************************************************************************************************/
    private void ConnectAchievements()
    {
        // Deferred through Invoke from OnShowStart rather than called directly.
        AchievementController.Connect();
    }

    /*****************************************************************************************************/
    // events

    private void HandleAppStore(tk2dButton source)
    {
        // Each handler returns early unless the screen is fully shown and not hiding, which drops
        // early or repeated taps during transitions.
        if (IsHiding || !IsShowing || !_showComplete)
        {
            return;
        }
        
        AnalyticsController.TrackButtonEvent("App Store");

        ApplicationController.OpenURL("http://itunes.apple.com/app/idAPP_STORE_ID", true);
    }

    private void HandleGooglePlay(tk2dButton source)
    {
        if (IsHiding || !IsShowing || !_showComplete)
        {
            return;
        }
        
        AnalyticsController.TrackButtonEvent("Google Play");

        ApplicationController.OpenURL("http://play.google.com/store/apps/details?id=GOOGLE_PLAY_APP_ID", true);
    }

    private void HandlePuzzles(tk2dButton source)
    {
        if (IsHiding || !IsShowing || !_showComplete)
        {
            return;
        }

        // Locks Escape for the transition that this location request starts.
        _locked = true;

        _controller.RequestLocation("LevelSelect", null, false);
    }

    private void HandleOptions(tk2dButton source)
    {
        if (IsHiding || !IsShowing || !_showComplete)
        {
            return;
        }
        
        RequestOverlayOpen("Options");
    }

    private void HandleAchievements(tk2dButton source)
    {
        if (IsHiding || !IsShowing || !_showComplete)
        {
            return;
        }
        
       // Opens the platform achievements UI through Unity's Social API.
       Social.ShowAchievementsUI();
    }

    private void HandleAbout(tk2dButton source)
    {
        // Block accidental multiple calls and early calls
        if (IsHiding || !IsShowing || !_showComplete)
        {
            return;
        }

        RequestOverlayOpen("About");
    }

    private void HandleBannerPressed(tk2dButton source)
    {
        // Block accidental multiple calls and early calls
        if (IsHiding || !IsShowing || !_showComplete)
        {
            return;
        }

        AnalyticsController.TrackEvent("Button", "Banner");

        ApplicationController.OpenURL(ApplicationDefs.CONFIG_BANNER_URL);
    }

    private void HandleEventConfigLoaded(ApplicationController sender)
    {
        // The config may arrive after the screen has started hiding, in which case the banner is
        // not shown.
        if(IsHiding)
        {
            return;
        }

        if (ApplicationDefs.CONFIG_BANNER_ENABLED)
        {
            ShowBanner();
        }
    }

    private void MoveLogoLayer()
    {
        // Runs two seconds after OnCreate, moving the reused logo and its children onto the view
        // layer.
        _containerLogo.SetLayer(GameDefs.kLayerView);
    }

    /*****************************************************************************************************/
    // coroutines

    private System.Collections.IEnumerator RoutineHide()
    {
        // Waits 0.35s, just past the 0.3s fade-outs started in OnHideStart, before reporting the
        // hide as complete.
        yield return new WaitForSeconds(0.35f);
        OnHideComplete();

        // One frame passes after OnHideComplete before ContainerLevelSets is looked up and the
        // centre content is moved under it.
        yield return null;

        // Create the Content set and move the content into it, by doing this move we also preserve the logo animations
        // as these are now direct children in a new conatianer
        MenuAudio.instance.FadeTitlesToLevels();

        Transform containerLevelSets = GameObject.Find("ContainerLevelSets").transform;
        // Reparenting keeps the centre content and its logo animations alive inside the level
        // select container.
        _containerCentre.parent = containerLevelSets;

        _spriteOptions.gameObject.SetActive(false);

        yield return new WaitForSeconds(1.5f);

        // Destruction happens only if the flag is still set; it is cleared first so DestroyView
        // passes it through to the base.
        if(_loadingLevelSelect)
        {
            _loadingLevelSelect = false;
            Destroy(_containerCentre.gameObject);
            DestroyView();
        }
    }

    private System.Collections.IEnumerator RoutineShow(float showTime)
    {
        // Screen width in view units; for example 1920 pixels at scale 2 gives 960, so the centre
        // content starts one screen width to the left.
        float sw = UnityEngine.Camera.main.pixelWidth/ApplicationController.scale;
        Transform containerLevelSets = GameObject.Find("ContainerLevelSets").transform;
        _containerCentre.parent = containerLevelSets;

        _containerCentre.localPosition = new Vector3(-sw, 0, 0);
        
        HOTween.Kill(_spriteSM);
        HOTween.Kill(_spriteAchievements);
        // HOTween.From animates from the given values to the current ones, so each sprite fades
        // from alpha 0 back to its present alpha once showTime has elapsed.
        HOTween.From(_spriteSM, 0.3f, new TweenParms().Prop("color", _spriteSM.color.SetAlpha(0f))
                                                         .Ease(EaseType.EaseOutQuad)
                                                         .Delay(showTime));
        HOTween.From(_spriteAchievements, 0.3f, new TweenParms().Prop("color", _spriteAchievements.color.SetAlpha(0f))
                                                         .Ease(EaseType.EaseOutQuad)
                                                         .Delay(showTime));
        if (_spriteGooglePlay.gameObject.activeInHierarchy)
        {
            HOTween.Kill(_spriteGooglePlay);
            HOTween.Kill(_spriteAppStore);
            HOTween.From(_spriteGooglePlay, 0.3f, new TweenParms().Prop("color", _spriteGooglePlay.color.SetAlpha(0f))
                                                                  .Ease(EaseType.EaseOutQuad)
                                                                  .Delay(showTime));
            HOTween.From(_spriteAppStore, 0.3f, new TweenParms().Prop("color", _spriteAppStore.color.SetAlpha(0f))
                                                                .Ease(EaseType.EaseOutQuad)
                                                                .Delay(showTime));
        }

        // Waits for the delay plus the 0.3s fade so completion lands right after the last fade
        // ends.
        yield return new WaitForSeconds(showTime + 0.3f);

        OnShowComplete();
    }
    /*****************************************************************************************************/
    // utils
    private void ShowBanner(float delay = 0)
    {
        // Activation follows the config flag, so a disabled banner also turns the banner object
        // off.
        _containerBanner.gameObject.SetActive(ApplicationDefs.CONFIG_BANNER_ENABLED);
        if(ApplicationDefs.CONFIG_BANNER_ENABLED)
        {
            HOTween.Kill(_containerBanner);
            HOTween.Kill(_textBanner);
            _textBanner.text = ApplicationDefs.CONFIG_BANNER_TEXT.ToUpper();
            // Both alphas are reset to zero before fading in, so repeated calls always restart
            // from invisible.
            _textBanner.color = _textBanner.color.SetAlpha(0f);
            _textBanner.Commit();
            _containerBanner.color = _containerBanner.color.SetAlpha(0f);
            
            // The banner background only rises to half opacity, while the text below goes to full.
            HOTween.To(_containerBanner, 0.5f, new TweenParms().Prop("color", _containerBanner.color.SetAlpha(0.5f))
                                                               .Ease(EaseType.EaseOutQuad)
                                                               .Delay(delay));
            
            HOTween.To(_textBanner, 0.5f, new TweenParms().Prop("color", _textBanner.color.SetAlpha(1f))
                                                          .Ease(EaseType.EaseOutQuad).OnUpdate(_textBanner.Commit)
                                                          .Delay(delay));
        }
    }
}
