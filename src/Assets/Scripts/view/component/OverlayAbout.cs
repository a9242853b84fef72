/*
 * Shows an About overlay with two horizontally sliding pages, About and Credits, switched by two
 * tab buttons under a moving pointer sprite. OnCreate looks up the children, wires the buttons and
 * then runs the base setup; OnShowStart fills the text from CopyController and resets to the About
 * page before the base slide-in. TogglePage moves the pointer and both page containers, either
 * instantly or by tween, and reports each page change to AnalyticsController. All button handlers
 * ignore presses while the overlay is hiding or not showing.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class OverlayAbout : AbstractTransmissionOverlay
{
    /// <summary>
    /// Horizontal distance between page positions; the page not in view sits one kWidth to the
    /// side.
    /// </summary>
    public const float kWidth = 686f;

    public const string OVERLAY = "About";

    private Transform _containerAbout;
    private Transform _containerCredits;

    private tk2dButton _buttonClose;
    private ComponentButton _buttonAbout;
    private ComponentButton _buttonCredits;
    private tk2dButton _buttonLearnMore;
    private tk2dButton _buttonMuseum;
    private tk2dButton _buttonPrivacy;
    private tk2dSprite _spritePointer;

    public OverlayAbout() : base(OVERLAY)
    {
    }

    protected override void OnCreate()
    {
        _containerAbout = transform.FindChild("ContainerAbout");
        _containerCredits = transform.FindChild("ContainerCredits");
        
        _buttonClose = transform.FindChild("ButtonClose").GetComponent<tk2dButton>();
        _buttonAbout = transform.FindChild("ButtonAbout").GetComponent<ComponentButton>();
        _buttonCredits = transform.FindChild("ButtonCredits").GetComponent<ComponentButton>();
        _buttonLearnMore = _containerAbout.FindChild("ButtonLearnMore").GetComponent<tk2dButton>();
        _buttonMuseum = _containerCredits.FindChild("ButtonMuseum").GetComponent<tk2dButton>();
        _buttonPrivacy = _containerAbout.FindChild("ButtonPrivacy").GetComponent<tk2dButton>();
        _spritePointer = transform.FindChild("SpritePointer").GetComponent<tk2dSprite>();
        
        _buttonClose.ButtonPressedEvent += HandleClose;
        _buttonAbout.ButtonPressedEvent += HandleAbout;
        _buttonCredits.ButtonPressedEvent += HandleCredits;
        _buttonLearnMore.ButtonPressedEvent += HandleLink;
        _buttonMuseum.ButtonPressedEvent += HandleLink;
        _buttonPrivacy.ButtonPressedEvent += HandleLink;

        // HACK
        _containerAbout.gameObject.SetActive(true);
        _containerCredits.gameObject.SetActive(true);

        // Runs after the lookups, wiring and container activation, so the base records position
        // and hit area from the finished hierarchy.
        base.OnCreate();
    }

    protected override void OnShowStart(object data)
    {
        tk2dTextMesh textHeader = _containerAbout.FindChild("Title").GetComponent<tk2dTextMesh>();
        FormattedTextMesh textPara = _containerAbout.FindChild("Description").GetComponent<FormattedTextMesh>();

        textHeader.text = CopyController.GetCopy("aboutTitle");
        // Copy is fetched and applied on every show, not just once in OnCreate.
        textPara.SetText(CopyController.GetCopy("about"));

        textHeader.Commit();

        // Forcing page 0 places pointer and pages instantly, so each show opens on About with no
        // slide.
        TogglePage(0, true);

        base.OnShowStart(data);
    }

    protected override void OnHideStart()
    {
        // Records the page view of the location the controller returns to.
        AnalyticsController.TrackPage(_controller.currentLocation.viewName);

        base.OnHideStart();
    }

    private void TogglePage(int index, bool force = false)
    {
        Vector3 pointerPosition = _spritePointer.transform.localPosition;
        // Any index other than 0 moves the pointer to the Credits button.
        pointerPosition.x = index == 0 ? _buttonAbout.transform.localPosition.x : _buttonCredits.transform.localPosition.x;

        if(force)
        {
            _spritePointer.transform.localPosition = pointerPosition;
        }
        else
        {
            HOTween.Kill(_spritePointer.transform);
            HOTween.To(_spritePointer.transform, 0.2f, new TweenParms().Prop("localPosition", pointerPosition).Ease(EaseType.EaseInOutQuad));
        }

        AnalyticsController.TrackPage(index == 0 ? "About" : index == 1 ? "Credits" : "Supporters");

        // The button of the current page is disabled so pressing it again does nothing; the other
        // stays live.
        _buttonAbout.enabled = !(index == 0);
        _buttonCredits.enabled = !(index == 1);

        // The second argument is true only for an animated switch, mirroring the pointer and
        // pages.
        _buttonCredits.ToggleActive(!_buttonCredits.enabled, !force);
        _buttonAbout.ToggleActive(!_buttonAbout.enabled, !force);

        // Forced placement only covers indices 0 and 1; any other index leaves the containers
        // where they are.
        if (force)
        {
            if(index == 0)
            {
                _containerAbout.transform.localPosition = new Vector3(0, 0, -5);
                _containerCredits.transform.localPosition = new Vector3(kWidth, 0, -5);
            }
            else if(index == 1)
            {
                _containerAbout.transform.localPosition = new Vector3(-kWidth, 0, -5);
                _containerCredits.transform.localPosition = new Vector3(0, 0, -5);
            }
        }
        else
        {
            HOTween.Kill(_containerAbout);
            HOTween.Kill(_containerCredits);

            // For index 1 the About page slides to -kWidth (-686) and Credits to 0; for index 0
            // About returns to 0 and Credits to 686; other indices move both further left.
            Vector3 aboutPosition = index == 0 ? new Vector3(0, 0, -5) : index == 1 ? new Vector3(-kWidth, 0, -5) : new Vector3(-1372, 0, -5);
            Vector3 creditsPosition = index == 1 ? new Vector3(0, 0, -5) : index == 0 ? new Vector3(kWidth, 0, -5) : new Vector3(-kWidth, 0, -5);

            HOTween.To(_containerAbout, 0.3f, new TweenParms().Prop("localPosition", aboutPosition).Ease(EaseType.EaseInOutQuad));
            HOTween.To(_containerCredits, 0.3f, new TweenParms().Prop("localPosition", creditsPosition).Ease(EaseType.EaseInOutQuad));
        }
    }

    // HANDLERS

    private void HandleCredits(tk2dButton source)
    {
        if (IsHiding || !IsShowing) return;

        TogglePage(1);
    }

    private void HandleAbout(tk2dButton source)
    {
        if (IsHiding || !IsShowing) return;

        TogglePage(0);
    }

    private void HandleClose(tk2dButton source)
    {
        if (IsHiding || !IsShowing) return;

        close();
    }

    private void HandleLink(tk2dButton source)
    {
        if (IsHiding || !IsShowing) return;

        string url = string.Empty;

        // Each button picks its own address and analytics event; a source matching none leaves url
        // empty.
        if (source == _buttonLearnMore) {
            url = "http://www.exhibition.example/learnmore";
			AnalyticsController.TrackButtonEvent("Learn more");
		}
        if (source == _buttonMuseum) {
            url = "http://www.exhibition.example/";
			AnalyticsController.TrackButtonEvent("Venue Site");
		}
        if (source == _buttonPrivacy) {
            url = "http://www.exhibition.example/privacy";
			AnalyticsController.TrackButtonEvent("Privacy Policy");
		}

        ApplicationController.OpenURL(url, false);
    }
}
