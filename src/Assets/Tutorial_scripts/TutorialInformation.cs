/*
 * Shows an information text and an arrow that react to the player's first signal. Dragging a
 * signal fades the arrow out, and ending the drag fades it back in, but only while no signal has
 * been created yet. The first created signal fades the text out for good. Handlers are attached in
 * OnCreate and detached in OnDestroy.
 */
using UnityEngine;
using Holoville.HOTween;

public class TutorialInformation : TutorialWithOverlay
{
    tk2dTextMesh _textInformation;

    tk2dSprite _spriteArrow;

    /// <summary>
    /// Set on the first EventSignalCreated and never reset, so from then on a drag stop no longer
    /// brings the arrow back.
    /// </summary>
    bool _signalCreated;

    protected override void OnCreate()
    {
        base.OnCreate();

        _textInformation =
            transform.FindChild("TextLabelInformation").GetComponent<tk2dTextMesh>();
        _spriteArrow =
            transform.FindChild("SpriteArrow").GetComponent<tk2dSprite>();

        _engine.EventSignalCreated +=
            new GameEngine.GameEngineEvent(HandleEventSignalCreated);

        _display.input.EventSignalDragStart +=
            new GameDisplayEvent(HandleEventSignalDragStart);

        _display.input.EventSignalDragStop +=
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

        base.OnDestroy();
    }

    void HandleEventSignalCreated(GameEngine sender, Signal signal)
    {
        _signalCreated = true;

        // Commit on each update applies the tweened color to the text mesh.
        HOTween.To(_textInformation, 0.3f, new TweenParms()
            .Prop("color", _textInformation.color.SetAlpha(0))
            .Ease(EaseType.EaseInQuad)
            .OnUpdate(_textInformation.Commit));
    }

    void HandleEventSignalDragStart(GameDisplay sender)
    {
        // Kills a fade-in still running from the previous drag stop so the two tweens do not
        // compete for the color.
        HOTween.Kill(_spriteArrow);
        HOTween.To(_spriteArrow, 0.3f, new TweenParms()
           .Prop("color", _spriteArrow.color.SetAlpha(0))
           .Ease(EaseType.EaseInQuad));

    }

    void HandleEventSignalDragStop(GameDisplay sender)
    {
        if (_signalCreated) return;

        HOTween.Kill(_spriteArrow);
        HOTween.To(_spriteArrow, 0.3f, new TweenParms()
           .Prop("color", _spriteArrow.color.SetAlpha(1))
           .Ease(EaseType.EaseOutQuad));
        
    }
}
