/*
 * Teaches removing a signal. It shows either the finger or the mouse tap sprites, chosen by
 * platform, together with a text label, and fades both in on creation. The color property sets
 * every chosen sprite at once, so HOTween can tween this component's color as one value. The first
 * EventSignalRemoved unsubscribes itself and fades the label and sprites out; OnDestroy removes
 * the handler again for the case where no signal was removed.
 */
using UnityEngine;
using Holoville.HOTween;

public class TutorialSignalsRemove : AbstractTutorialDisplay
{
    tk2dTextMesh
        _textLabel;

    tk2dSprite[]
        _spriteFinger;

    Color _color;

    /// <summary>
    /// The setter writes the value to every sprite in _spriteFinger, so it must not be used before
    /// OnCreate fills that array.
    /// </summary>
    public Color color
    {
        get { return _color; }
        set
        {
            _color = value;
            for (int i = 0, j = _spriteFinger.Length; i < j; i++)
            {
                _spriteFinger[i].color = color;
            }
        }
    }

    protected override void OnCreate()
    {
        _engine.EventSignalRemoved +=
            new GameEngine.GameEngineEvent(HandleEventSignalRemoved);

        Transform fingerT = transform.FindChild("FingerTap");
        Transform mouseT = transform.FindChild("MouseTap");

        // Mobile gets the finger sprites and any other platform the mouse ones, but only Web
        // activates the mouse object; on a platform that is neither, neither object is active.
        Transform t = ApplicationController.platform == Platform.Mobile ? fingerT : mouseT;
        fingerT.gameObject.SetActive(ApplicationController.platform == Platform.Mobile);
        mouseT.gameObject.SetActive(ApplicationController.platform == Platform.Web);
        
        _spriteFinger = t.GetComponentsInChildren<tk2dSprite>();
        _textLabel =
            transform.FindChild("TextLabel").GetComponent<tk2dTextMesh>();

        _textLabel.color = _textLabel.color.SetAlpha(0);
        // Starts fully transparent using the first sprite's RGB, so the chosen object needs at
        // least one tk2dSprite.
        color = _spriteFinger[0].color.SetAlpha(0);

        MoveToGUI(_textLabel);

        HOTween.To(this, 0.8f, new TweenParms()
            .Prop("color", color.SetAlpha(1))
            .Ease(EaseType.EaseOutQuad));

        // The label fades in 0.3 s after the sprites start, and Commit on each update applies its
        // color.
        HOTween.To(_textLabel, 0.8f, new TweenParms()
            .Prop("color", _textLabel.color.SetAlpha(1))
            .Ease(EaseType.EaseOutQuad)
            .OnUpdate(_textLabel.Commit)
            .Delay(0.3f));

        _textLabel.text =
            CopyController.GetCopy("tutorialSignalRemove");
        _textLabel.Commit();
    }

    void HandleEventSignalRemoved(GameEngine sender, Signal signal)
    {
        _engine.EventSignalRemoved -=
            new GameEngine.GameEngineEvent(HandleEventSignalRemoved);

        // Kills a fade-in still running if a signal is removed early, so the fade-out starts from
        // the current alpha.
        HOTween.Kill(_textLabel);
        HOTween.To(_textLabel, 0.4f, new TweenParms()
           .Prop("color", _textLabel.color.SetAlpha(0))
           .Ease(EaseType.EaseInQuad)
           .OnUpdate(_textLabel.Commit));

        HOTween.Kill(this);
        HOTween.To(this, 0.4f, new TweenParms()
            .Prop("color", color.SetAlpha(0))
            .Ease(EaseType.EaseInQuad));
    }

    protected override void OnDestroy()
    {
        _engine.EventSignalRemoved -=
            new GameEngine.GameEngineEvent(HandleEventSignalRemoved);

        base.OnDestroy();
    }
}
