/*
 * Draws a colored ring with a star marker that switches between "off" and "on" states. Setup finds
 * the child transforms, colors them from the target's receiver group, and listens for the
 * GameDisplay setup event; that event then subscribes to resolution changes and positions the
 * star. For swapper targets, Update keeps the colors in step with whether the group is set.
 * ToggleActive fades the ring's alpha and swaps which star child is visible.
 */
using UnityEngine;
using System.Collections;

public class StarRing : MonoBehaviour
{
    private Transform _containerStar;
    private Transform _starOn;
    private Transform _starOff;
    private tk2dSprite _spriteRing;
    private tk2dSprite _spriteStarOff;

    private GameDisplay _display;
    private AbstractTransmitterReceiver _informationTarget;
    private AbstractElementDisplay _targetDisplay;

    private bool _active;
    private bool _isSet;

    private float _targetAlpha;

    public void Setup(AbstractTransmitterReceiver informationTarget, AbstractElementDisplay targetDisplay)
    {
        _active = false;
        _informationTarget = informationTarget;
        _targetDisplay = targetDisplay;
        _display = Object.FindObjectOfType<GameDisplay>();
        _display.EventSetup += HandleEventSetup;

        _containerStar = transform.FindChild("ContainerStar");
        _spriteRing = transform.FindChild("SpriteRing").GetComponent<tk2dSprite>();
        // The prefab's ring alpha is kept as the resting alpha; later color changes reuse it.
        _targetAlpha = _spriteRing.color.a;
        _starOn = _containerStar.FindChild("On");
        _starOff = _containerStar.FindChild("Off");
        _spriteStarOff = _starOff.GetComponentInChildren<tk2dSprite>();
        
        _starOn.gameObject.SetActive(false);
        _starOff.gameObject.SetActive(true);

        Color baseColor = GameDefs.GetColorForGroup(_informationTarget.receiverGroup);
        _spriteStarOff.color = baseColor;
        _spriteRing.color = baseColor.SetAlpha(_targetAlpha);

        _isSet = false;
    }

    protected void OnDestroy()
    {
        ApplicationController.EventResolutionChanged -= HandleEventResolutionChanged;
    }

    protected void Update()
    {
        // Only swapper targets with a SwapperTransmitterDisplay change color after Setup.
        if (_informationTarget is SwapperTransmitter)
        {
            SwapperTransmitter t = _informationTarget as SwapperTransmitter;

            SwapperTransmitterDisplay targetDisplay = _targetDisplay as SwapperTransmitterDisplay;
            if (targetDisplay == null)
                return;

            if (!t.IsGroupSet)
            {
                // While the group is unset, the second group color is applied every frame and
                // _isSet is cleared.
                Color col1 = targetDisplay.groupColor2;
                _spriteStarOff.color = col1;
                _spriteRing.color = col1.SetAlpha(_targetAlpha);
                _isSet = false;
            }
            else if (t.IsGroupSet && !_isSet)
            {
                Color col1 = GameDefs.GetColorForGroup(_informationTarget.receiverGroup);
                _spriteStarOff.color = col1;
                _spriteRing.color = col1.SetAlpha(_targetAlpha);
                _isSet = true;
            }
        }
    }
        
    public void ToggleActive(bool active)
    {
        // Acts only on a real state change: it kills any running ring tween, then fades alpha to 1
        // (activating) or back to the resting alpha (deactivating) over 0.3 s.
        if (active && !_active)
        {
            Holoville.HOTween.HOTween.Kill(_spriteRing);
            Holoville.HOTween.HOTween.To(_spriteRing, 0.3f, new Holoville.HOTween.TweenParms().Prop("color", (_spriteRing.color.SetAlpha(1))).Ease(Holoville.HOTween.EaseType.EaseOutQuad));
            _active = true;
        }
        else if (!active && _active)
        {
            Holoville.HOTween.HOTween.Kill(_spriteRing);
            Holoville.HOTween.HOTween.To(_spriteRing, 0.3f, new Holoville.HOTween.TweenParms().Prop("color", (_spriteRing.color.SetAlpha(_targetAlpha))).Ease(Holoville.HOTween.EaseType.EaseInQuad));
            _active = false;
        }

        // The star children are updated on every call, even when the state did not change.
        _starOn.gameObject.SetActive(_active);
        _starOff.gameObject.SetActive(!_active);
    }

    private void HandleEventSetup(GameDisplay sender)
    {
        // Resolution updates are subscribed only after the display reports setup, so the first
        // UpdatePosition sees a set-up display.
        ApplicationController.EventResolutionChanged += HandleEventResolutionChanged;
        UpdatePosition();
    }

    void HandleEventResolutionChanged(ApplicationController sender)
    {
        // Wait to update because the camera is also updating
        StopCoroutine("RoutineResize");
        StartCoroutine("RoutineResize");
    }

    IEnumerator RoutineResize()
    {
        // With more than one overlay showing, it waits four frames before repositioning.
        if (Object.FindObjectOfType<ViewController>().showingOverlays.Length > 1)
        {
            yield return null;
            yield return null;
            yield return null;
            yield return null;
        }

        UpdatePosition();
    }

    private void UpdatePosition()
    {
        // The star sits on a 45° diagonal from the ring's center at a radius of GetGUILength(1.9);
        // for a 100-unit radius that is about +70.7 on x and +70.7 on y.
        float circleAngle = 45f * Mathf.Deg2Rad;
        float offset = _display.GetGUILength(1.9f, true);
        

        Vector3 center = _display.GetGUIPosition(_spriteRing.transform.position, true);
        center.x += (Mathf.Cos(circleAngle) * offset);
        center.y += (Mathf.Sin(circleAngle) * offset);

        _containerStar.transform.position = center.SnapToPixel();
    }
}
