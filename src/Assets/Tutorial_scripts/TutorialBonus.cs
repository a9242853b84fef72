/*
 * Runs a two-step tutorial. The inherited tooltip and first mask come first. Closing them fades
 * that mask, and after the overlay's tween-out time plus 0.1 s a second tooltip and mask appear
 * over the GUI menu button. The _stage2 flag switches Update from the base behaviour to a
 * tap-to-close check. The second close hides everything, unlocks the display and calls
 * DispatchClosed once the overlay has tweened out.
 */
using UnityEngine;
using Holoville.HOTween;

public class TutorialBonus : TutorialWithOverlay
{
    public string tooltip2HeaderID;

    public string tooltip2BodyID;

    /// <summary>
    /// Second tooltip, taken from the children; it stays hidden until ShowNext and reports its
    /// close through HandleEventClose2.
    /// </summary>
    TutorialToolip _tooltip2;

    tk2dBaseSprite _mask1;

    tk2dBaseSprite _mask2;

    /// <summary>
    /// Authored scale of the second mask, read before the mask is hidden so ShowMask can grow it
    /// back to this size later.
    /// </summary>
    Vector3 _scale2;

    /// <summary>
    /// False while the inherited tooltip is up; HandleEventClose sets it, and it decides which
    /// branch Update takes.
    /// </summary>
    bool _stage2;

    OverlayGameGUI _gui;

    protected override void OnCreate()
    {
        base.OnCreate();

        _tooltip2 = GetComponentInChildren<TutorialToolip>();
        _tooltip2.EventClose +=
            new TutorialToolip.TooltipEvent(HandleEventClose2);
        _tooltip2.Setup(tooltip2HeaderID, tooltip2BodyID);
        _tooltip2.gameObject.SetActive(false);
        _tooltip2.hasSound = true;

        _mask1 =
            _overlay.maskContainer.FindChild("SpriteMask").GetComponent<tk2dBaseSprite>();
        _mask2 =
            _overlay.maskContainer.FindChild("SpriteMask2").GetComponent<tk2dBaseSprite>();
        _scale2 = _mask2.transform.localScale;

        _tooltip2.gameObject.SetActive(false);
        _mask2.gameObject.SetActive(false);

        _gui = FindObjectOfType<OverlayGameGUI>();

        MoveToGUI(_tooltip2, true);

        // The button position is in the GUI front camera's world space; going to screen space and
        // back through the overlay camera puts the mask over the same spot on screen, keeping the
        // mask's own z.
        Vector3 screenPointMenu = _gui.buttonMenu.transform.position;
        Vector3 worldPointMenu =
            _overlay.overlayCamera.ScreenToWorldPoint(_display.cameraGameGUIFront.WorldToScreenPoint
                (screenPointMenu));

        _mask2.transform.position =
            worldPointMenu.SetZ(_mask2.transform.position.z);
        _tooltip2.transform.position =
            screenPointMenu - new Vector3(0, 20, 0);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        _tooltip2.EventClose -=
            new TutorialToolip.TooltipEvent(HandleEventClose2);
    }

    protected void Update()
    {
        if (_stage2)
        {
            // In stage two the base Update no longer runs, and a mouse release within 0.5 s of
            // stage one closing (_showTime) is ignored.
            if(_showing && Time.time - _showTime > 0.5f)
            {
                if(Input.GetMouseButtonUp(0))
                {
                    HandleEventClose2();
                }
            }
        }
        else base.Update();              
    }

    protected override void AlignComponents()
    {
        base.AlignComponents();

        // Skipped until OnCreate has found the second tooltip; otherwise repeats OnCreate's
        // placement of the mask and tooltip each time alignment runs.
        if (_tooltip2 != null)
        {
            Vector3 screenPointMenu = _gui.buttonMenu.transform.position;
            Vector3 worldPointMenu =
                _overlay.overlayCamera.ScreenToWorldPoint(_display.cameraGameGUIFront.WorldToScreenPoint
                    (screenPointMenu));

            _mask2.transform.position =
                worldPointMenu.SetZ(_mask2.transform.position.z);
            _tooltip2.transform.position =
                screenPointMenu - new Vector3(0, 20, 0);
        }
    }

    protected override void HandleEventClose()
    {
        _tooltip.EventClose -= new TutorialToolip.TooltipEvent(HandleEventClose);
        _tooltip.Hide();
        // Stops any running tween on the first mask so the fade to alpha 0 does not compete with
        // it.
        HOTween.Kill(_mask1);
        HOTween.To(_mask1, 0.5f, new TweenParms()
            .Prop("color", _mask1.color.SetAlpha(0))
            .Ease(EaseType.EaseInQuad));
        _stage2 = true;
        _showTime = Time.time;

        GameAudio.instance.PlayDoubleTap();
        // ShowNext waits for the overlay's tween-out plus 0.1 s before the second mask is shown.
        Invoke("ShowNext", _overlay.tweenOutTime + 0.1f);
    }

    void ShowNext()
    {
        _tooltip2.gameObject.SetActive(true);
        _tooltip2.Show(false);
        _mask2.gameObject.SetActive(true);
        _overlay.ShowMask(_mask2.transform, _scale2);
    }

    protected void HandleEventClose2()
    {
        // Unsubscribing and clearing _showing first keep both the tooltip event and Update's tap
        // check from running this a second time.
        _tooltip2.EventClose -=
            new TutorialToolip.TooltipEvent(HandleEventClose2);
        _showing = false;
        _overlay.Hide();
        _tooltip2.Hide();
        _display.IsLocked = false;

        GameAudio.instance.PlayDoubleTap();
        Invoke("DispatchClosed", _overlay.tweenOutTime);
    }
}
