/*
 * Shows a shape-introduction screen for one world, which arrives as a WorldVO when the view starts
 * showing. OnCreate caches child objects and wires the Continue button. OnShowStart fills the
 * localised text, starts the world's music, records the shape as seen and builds a
 * platform-specific diagram held still until OnShowComplete plays it. Continue opens the world's
 * first level and Escape goes back to LevelSelect, but both do nothing unless the view is showing
 * and not hiding. Hiding slides the content away under an overlay that fades in, completes the
 * hide, fades the overlay out and then destroys the view.
 */
using UnityEngine;

using Holoville.HOTween;

public class ViewShape : AbstractLocationView
{
    /*****************************************************************************************************/

    // vars
    private tk2dTextMesh _textTitle;
    private FormattedTextMesh _textDescription;
    private tk2dButton _buttonContinue;
    private tk2dSlicedSprite _spriteOverlay;

    private Transform _containerAnim;
    private Transform _containerContent;

    private Animation _animDiagram;

    /// <summary>
    /// Set in OnShowStart and read by the Continue, Escape and hide paths, so those all assume a
    /// show has already started.
    /// </summary>
    private WorldVO _world;

    /*****************************************************************************************************/
    // constructor
    public ViewShape(string location) : base(location)
    {
    }

    /*****************************************************************************************************/

    protected override void OnCreate()
    {
        // Cache
        _containerContent = transform.FindChild("ContainerContent");
        _textTitle = _containerContent.FindChild("TextTitle").GetComponent<tk2dTextMesh>();
        _textDescription = _containerContent.FindChild("TextDescription").GetComponent<FormattedTextMesh>();

        // The lower-centre footer anchor is optional: when it exists it is bound to the main
        // camera and the button is looked up under it, otherwise directly under this view.
        if(transform.FindChild ("Anchor (LowerCenter)") != null)
        {
            tk2dCameraAnchor anchorFooter = transform.FindChild("Anchor (LowerCenter)").GetComponent<tk2dCameraAnchor>();
            anchorFooter.AnchorCamera = UnityEngine.Camera.main;
            _buttonContinue = anchorFooter.transform.FindChild("ButtonContinue").GetComponent<tk2dButton>();
        }
        else
        {
            _buttonContinue = transform.FindChild("ButtonContinue").GetComponent<tk2dButton>();
        }
        _containerAnim = _containerContent.FindChild("ContainerAnim");
        _spriteOverlay = transform.FindChild("SpriteOverlay").GetComponent<tk2dSlicedSprite>();

        // Listeners
        _buttonContinue.ButtonPressedEvent += (HandleContinue);
    }

    /*****************************************************************************************************/

    protected override void OnShowStart(System.Object data)
    {
        // CAche
        _world = data as WorldVO;

        // Music
        MenuAudio.instance.FadeGameIn(_world.id, 0f);

        // Save flag
        PlayerController.SeenShape(_world.id);

        // Analytics
        AnalyticsController.TrackPage("Shape " + _world.shapeName);

        // Localise text
        _textTitle.text = CopyController.GetCopy("shape" + _world.shapeName + "Title");
        // Commit pushes the new title text into the tk2d mesh, while the formatted description
        // takes its text in a single SetText call.
        _textTitle.Commit();
        _textDescription.SetText(CopyController.GetCopy("shape" + _world.shapeName));

        // Create anim
        Transform containerDiagram = UtilsGeneric.InstantiateResource("Prefabs/View/Components/PrefabDiagram" + _world.shapeName + ((ApplicationController.platform == Platform.Web) ? "Web" : string.Empty));
        containerDiagram.transform.parent = _containerAnim;
        containerDiagram.transform.localPosition = Vector3.zero;
        _animDiagram = containerDiagram.animation;
        // The prefab's default clip is addressed by name to reach its AnimationState.
        string animName = _animDiagram.clip.name;
        _animDiagram.playAutomatically = false;
        // Rewinds the clip to time zero and samples it so the diagram shows its first frame, then
        // stops it; it stays there until OnShowComplete calls Play.
        _animDiagram[animName].enabled = false;
        _animDiagram[animName].time = 0;
        _animDiagram.Sample();
        _animDiagram[animName].enabled = true;
        _animDiagram.Stop();

        // Complete in delay, but wait for text animation to finish
        Invoke("OnShowComplete", 1.2f);
    }

    /// <summary>
    /// Called by name from the delayed Invoke in OnShowStart, so renaming it breaks that call.
    /// </summary>
    protected override void OnShowComplete()
    {
        base.OnShowComplete();

        _animDiagram.Play();
    }

    protected override void OnHideStart()
    {
        StartCoroutine(RoutineHide());
    }

    /*****************************************************************************************************/

    protected void Update()
    {
        // Escape key
        if (Input.GetKeyUp(KeyCode.Escape) && IsShowing && !IsHiding)
        {
            // Restores the level-select background colours and fades the game music out before
            // going back, handing the same world to LevelSelect.
            BackgroundRenderer bg = FindObjectOfType<BackgroundRenderer>();
            bg.SetColors(GameDefs.instance.levelSelect1, GameDefs.instance.levelSelect2, false);

            MenuAudio.instance.FadeGameOut(-1f);

            RequestLocation("LevelSelect", _world);
        }
    }

    /*****************************************************************************************************/

    public override void DestroyView ()
    {
    }

    /*****************************************************************************************************/

    /*****************************************************************************************************/
    // events

    /*****************************************************************************************************/

    private void HandleContinue(tk2dButton source)
    {
        // Block accidental multiple calls and early calls
        if (IsHiding || !IsShowing)
        {
            // Escape uses the same showing-and-not-hiding check.
            return;
        }

        // Music
        MenuAudio.instance.FadeLevelsOut(-1f);

        // Enters the level whose id comes first in the world's levels list.
        RequestLocation("Level", DataController.GetLevelForID(_world.levels[0]));
    }

    /*****************************************************************************************************/
    // coroutines

    /*****************************************************************************************************/

    private System.Collections.IEnumerator RoutineHide()
    {
        // Content slides left by one full camera width; with a width of 1024 it ends at x = -1024,
        // off screen, while the overlay sized to the whole view fades to opaque over the same 0.5
        // seconds.
        Vector2 cd = ApplicationController.mainCameraDimensions;
        // Killing existing tweens on a target first keeps an older tween from fighting the new
        // one.
        HOTween.Kill(_containerContent);
        HOTween.To(_containerContent, 0.5f, new TweenParms().Prop("localPosition", new Vector3(-cd.x, 0, 0))
                                                            .Ease(EaseType.EaseInQuad));

        _spriteOverlay.dimensions = cd;
        _spriteOverlay.gameObject.SetActive(true);
        HOTween.Kill(_spriteOverlay);
        HOTween.To(_spriteOverlay, 0.5f, new TweenParms().Prop("color", _spriteOverlay.color.SetAlpha(1f))
                                                         .Ease(EaseType.EaseInQuad));
        
        // Wait for text to animate away
        yield return new WaitForSeconds(0.5f);
        
        // Block interaction
        _buttonContinue.gameObject.SetActive(false);
        // Complete transition out
        OnHideComplete();
        // Wait for level loading to get started
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        // Fade out overlay to reveal new location
        if(_controller.currentLocation is ViewGame)
        {
            // Checks the location the controller now reports as current; for the game view the
            // background moves to the world's dark colours over 0.8 seconds, matching the overlay
            // fade.
            FindObjectOfType<BackgroundRenderer>().SetColors(_world.colorDark1, _world.colorDark2, false, 0.8f);
        }
        HOTween.Kill(_spriteOverlay);
        HOTween.To(_spriteOverlay, 0.8f, new TweenParms().Prop("color", _spriteOverlay.color.SetAlpha(0f))
                                                         .Ease(EaseType.EaseInQuad));
        // Destroying only after the 0.8 second fade lets the overlay finish revealing the new
        // location.
        yield return new WaitForSeconds(0.8f);
        
        // Destroy
        Destroy(gameObject);
    }
}
