/*
 * Drives a drag hint (finger on Mobile, mouse otherwise) that teaches the player to create a
 * signal. OnCreate hides the hint and starts RoutineStart. After 9 seconds, unless the mouse is
 * down, that routine rewinds and plays the hint animation and fades it in. Dragging fades the hint
 * out, and releasing restarts and fades it back in unless the level is complete. The first created
 * signal stops the routine and unsubscribes all handlers, so the hint no longer responds. Fades
 * tween the color property on this object, whose setter copies the value to every hint sprite.
 */
using System.Collections;
using UnityEngine;
using Holoville.HOTween;

public class TutorialSignalsCreate : AbstractTutorialDisplay
{
    tk2dSprite[]
        _spriteFinger;

    tk2dAlphaAnimation[]
        _spriteAlpha;

    Animation
        _fingerAnimation;

    Color
        _color;

    /// <summary>
    /// HOTween drives this property by name, so the setter runs on every tween step.
    /// </summary>
    public Color color
    {
        set
        {
            _color = value;
            for (int i = 0, j = _spriteFinger.Length; i < j; i++)
            {
                // The getter returns _color, which was just set, so every sprite receives the new
                // value.
                _spriteFinger[i].color = color;
            }
        }
        get
        {
            return _color;
        }
    }

    protected override void OnCreate()
    {
        _engine.EventSignalCreated +=
            new GameEngine.GameEngineEvent(HandleEventSignalCreated);

        _display.input.EventSignalDragStart +=
            new GameDisplayEvent(HandleEventSignalDragStart);

        _display.input.EventSignalDragStop +=
            new GameDisplayEvent(HandleEventSignalDragStop);

        Transform fingerA = transform.FindChild("FingerDrag");
        Transform mouseA = transform.FindChild("MouseDrag");

        // t is the mouse hint for any platform other than Mobile.
        Transform t = ApplicationController.platform == Platform.Mobile ? fingerA : mouseA;

        fingerA.gameObject.SetActive(ApplicationController.platform == Platform.Mobile);
        mouseA.gameObject.SetActive(ApplicationController.platform == Platform.Web);

        _fingerAnimation = t.animation;
        _spriteFinger = t.GetComponentsInChildren<tk2dSprite>();
        _spriteAlpha = t.GetComponentsInChildren<tk2dAlphaAnimation>();

        SetAlphaEnabled(false);
        // Needs at least one sprite under the chosen hint; the hint starts with its own RGB at
        // alpha 0.
        color = _spriteFinger[0].color.SetAlpha(0);

        _fingerAnimation.gameObject.SetActive(false);
        _fingerAnimation.Stop();

        StartCoroutine("RoutineStart");
    }   

    void HandleStart()
    {
        _fingerAnimation.gameObject.SetActive(true);
        string clip = _fingerAnimation.clip.name;
        // Disabling the clip, setting time 0, then sampling applies the first frame before
        // playback resumes from the start.
        _fingerAnimation[clip].enabled = false;
        _fingerAnimation[clip].time = 0;
        _fingerAnimation.Sample();
        _fingerAnimation[clip].enabled = true;
        _fingerAnimation.Play();
        SetAlphaEnabled(true);
    }

    IEnumerator RoutineStart()
    {
        yield return new WaitForSeconds(9.0f);
        // If the player is already pressing, the hint is skipped entirely.
        if (!_display.input.mouseDown)
        {
            _fingerAnimation.gameObject.SetActive(true);
            string clip = _fingerAnimation.clip.name;
            _fingerAnimation[clip].enabled = false;
            _fingerAnimation[clip].time = 0;
            _fingerAnimation.Sample();
            _fingerAnimation[clip].enabled = true;
            _fingerAnimation.Play();
            // Waiting one frame lets the rewound pose show before the fade begins.
            yield return null;

            HOTween.Kill(this);
            HOTween.To(this, 0.3f, new TweenParms()
                .Prop("color", _color.SetAlpha(1))
                .Ease(EaseType.EaseInQuad));
            yield return new WaitForSeconds(0.3f);
            // The alpha animations are enabled only once the 0.3 s fade-in has finished.
            SetAlphaEnabled(true);
        }
    }

    void HandleEventSignalDragStart(GameDisplay sender)
    {
        SetAlphaEnabled(false);

        HOTween.Kill(this);
        HOTween.To(this, 0.3f, new TweenParms()
            .Prop("color", color.SetAlpha(0))
            .Ease(EaseType.EaseInQuad));
    }

    void HandleEventSignalDragStop(GameDisplay sender)
    {
        // After completion, releasing a drag no longer brings the hint back.
        if (_engine.IsComplete)
            return;

        // Unlike RoutineStart, this enables the alpha animations at once, while the fade-in is
        // still running.
        HandleStart();

        HOTween.Kill(this);
        HOTween.To(this, 0.3f, new TweenParms()
            .Prop("color", color.SetAlpha(1))
            .Ease(EaseType.EaseOutQuad));
    }

    void HandleEventSignalCreated(GameEngine sender, Signal signal)
    {
        CancelInvoke("HandleStart");
        // Stopping by string works because the coroutine was started by string.
        StopCoroutine("RoutineStart");
        _engine.EventSignalCreated -=
            new GameEngine.GameEngineEvent(HandleEventSignalCreated);

        _display.input.EventSignalDragStart -=
            new GameDisplayEvent(HandleEventSignalDragStart);

        _display.input.EventSignalDragStop -=
            new GameDisplayEvent(HandleEventSignalDragStop);
    }

    protected override void OnDestroy()
    {
        _engine.EventSignalCreated -=
            new GameEngine.GameEngineEvent(HandleEventSignalCreated);

        _display.input.EventSignalDragStart -=
            new GameDisplayEvent(HandleEventSignalDragStart);

        _display.input.EventSignalDragStop -=
            new GameDisplayEvent(HandleEventSignalDragStop);

        // Handlers are removed before the base teardown.
        base.OnDestroy();
    }

    void SetAlphaEnabled(bool enabled)
    {
        // Enables or disables every tk2dAlphaAnimation under the chosen hint.
        for (int i = 0, j = _spriteAlpha.Length; i < j; i++)
        {
            _spriteAlpha[i].enabled = enabled;
        }
    }
    
}
