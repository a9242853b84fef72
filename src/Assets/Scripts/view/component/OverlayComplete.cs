/*
 * Fades in a completion overlay with a logo, optional remaining-stars text and a Continue button
 * over a screen blur, and fades it all out when Continue closes it. OnCreate anchors the button
 * container to the main camera and finds the sprites; OnShowStart runs the fade-in tweens and
 * schedules OnShowComplete after one second. OnHideStart stops trophy audio, hides the blur and
 * schedules OnHideComplete, which unloads the trophy audio assets after the base completion.
 */
using UnityEngine;
using Holoville.HOTween;

public class OverlayComplete : AbstractOverlayView
{
    protected ScreenBlur _blur;
    
    /// <summary>
    /// When true, each show rewrites the info text with the stars left to earn.
    /// </summary>
    public bool setStarsText;

    private tk2dSprite _spriteLogo;
    private tk2dSlicedSprite _spriteOverlay;
    private tk2dTextMesh _textInfo;
    private ComponentButton _buttonContinue;

    public OverlayComplete(string overlay) : base(overlay)
    {
    }

    protected override void OnCreate()
    {
        base.OnCreate();

        Transform containerLogo = transform.FindChild("ContainerLogo");
        tk2dCameraAnchor anchor = transform.FindChild("Anchor (LowerCenter)").GetComponent<tk2dCameraAnchor>();
        // Ties the lower-centre anchor to the main camera so the Continue button stays pinned to
        // that screen edge.
        anchor.AnchorCamera = Camera.main;

        _spriteOverlay = transform.FindChild("SpriteOverlay").GetComponent<tk2dSlicedSprite>();
        _spriteLogo = containerLogo.GetComponent<tk2dSprite>();
        _textInfo = containerLogo.FindChild("TextMeshInfo").GetComponent<tk2dTextMesh>();
        _buttonContinue = anchor.transform.FindChild("ButtonContinue").GetComponent<ComponentButton>();
        _buttonContinue.ButtonPressedEvent += HandleContinue;

        _blur = FindObjectOfType<ScreenBlur>();
    }

    protected override void OnShowStart(object data)
    {
        AnalyticsController.TrackPage(viewName);

        if(setStarsText)
        {
            int totalStars = DataController.GetTotalStars();
            int playerStars = PlayerController.GetStars();
            // Despite its name this is the count still to earn: total 10 and player 7 give 3 and
            // "STARS"; player 9 gives 1 and "STAR"; player 10 gives 0 and hides the text.
            int starsFound = totalStars - playerStars;
            string frag = starsFound == 1 ? "STAR" : "STARS";

            _textInfo.text = "YOU HAVE " + starsFound + " " + frag + "\n LEFT TO EARN";
            _textInfo.Commit();

            // check to see if there is any left

            _textInfo.gameObject.SetActive(starsFound > 0);
        }
        

        _blur.Show();

        // Starts the button invisible so the tween below can fade it in.
        _buttonContinue.buttonAlpha = 0f;

        // From tweens animate from the given faded values back to the current ones.
        HOTween.From(_spriteOverlay, 0.5f, new TweenParms().Prop("color", UtilsColor.SetAlpha(_spriteOverlay.color, 0f)).Ease(EaseType.EaseOutQuad));
        HOTween.From(_spriteLogo.transform, 0.3f, new TweenParms().Prop("localScale", Vector3.one * 0.8f).Ease(EaseType.EaseOutQuad).Delay(0.3f));
        HOTween.From(_spriteLogo, 0.5f, new TweenParms().Prop("color", UtilsColor.SetAlpha(_spriteLogo.color, 0f)).Ease(EaseType.EaseOutQuad).Delay(0.3f));
        // The text mesh needs Commit on every update for the colour change to show.
        HOTween.From(_textInfo, 0.5f, new TweenParms().Prop("color", UtilsColor.SetAlpha(_textInfo.color, 0f)).Ease(EaseType.EaseOutQuad).Delay(0.3f).OnUpdate(_textInfo.Commit));
        HOTween.To(_buttonContinue, 0.5f, new TweenParms().Prop("buttonAlpha", 1).Ease(EaseType.EaseOutQuad).Delay(0.3f));

        // Covers the longest fade-in, 0.3 seconds delay plus 0.5 seconds.
        Invoke("OnShowComplete", 1f);
    }

    protected override void OnHideStart()
    {
        AnalyticsController.TrackPage(_controller.currentLocation.viewName);

        MenuAudio.instance.StopTrophyOverlay();

        _blur.Hide(0.3f);

        HOTween.To(_spriteOverlay, 0.3f, new TweenParms().Prop("color", UtilsColor.SetAlpha(_spriteOverlay.color, 0f)).Ease(EaseType.EaseInQuad).Delay(0.2f));
        HOTween.To(_spriteLogo, 0.3f, new TweenParms().Prop("color", UtilsColor.SetAlpha(_spriteLogo.color, 0f)).Ease(EaseType.EaseInQuad));
        HOTween.To(_textInfo, 0.3f, new TweenParms().Prop("color", UtilsColor.SetAlpha(_textInfo.color, 0f)).Ease(EaseType.EaseInQuad).OnUpdate(_textInfo.Commit));
        HOTween.To(_buttonContinue, 0.3f, new TweenParms().Prop("buttonAlpha", 0).Ease(EaseType.EaseInQuad));

        // Waits out the overlay fade, 0.2 seconds delay plus 0.3 seconds, before completing.
        Invoke("OnHideComplete", 0.51f);
    }

    protected override void OnHideComplete()
    {
        base.OnHideComplete();

        MenuAudio.instance.UnloadTrophyBlueAssets();
        MenuAudio.instance.UnloadTrophyGoldAssets();
    }

    // HANDLERS

    private void HandleContinue(tk2dButton source)
    {
        // Presses during fades or before showing are ignored.
        if (!IsShowing || IsHiding) return;

        close();
    }
}
