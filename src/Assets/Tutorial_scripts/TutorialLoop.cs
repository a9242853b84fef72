/*
 * Guides the player to close a loop of four transceivers tagged t1 to t4, with one arrow for each
 * neighbouring pair: t1-t2, t2-t3, t3-t4 and t4-t1. Whenever the engine creates or removes a
 * signal, CheckSignals rescans every signal and shows an arrow only while no signal joins its pair
 * in either direction. While a signal is dragged all four arrows fade out, and when the drag ends
 * they fade back in. Handlers are added in OnCreate and removed in OnDestroy.
 */
using UnityEngine;
using Holoville.HOTween;

public class TutorialLoop : TutorialWithOverlay
{
    tk2dSprite _spriteArrow1;
    tk2dSprite _spriteArrow2;
    tk2dSprite _spriteArrow3;
    tk2dSprite _spriteArrow4;

    protected override void OnCreate()
    {
        base.OnCreate();

        _spriteArrow1 =
            transform.FindChild("SpriteArrow1").GetComponent<tk2dSprite>();
       _spriteArrow2 =
            transform.FindChild("SpriteArrow2").GetComponent<tk2dSprite>();
       _spriteArrow3 =
            transform.FindChild("SpriteArrow3").GetComponent<tk2dSprite>();
       _spriteArrow4 =
            transform.FindChild("SpriteArrow4").GetComponent<tk2dSprite>();

        _display.input.EventSignalDragStart +=
            new GameDisplayEvent(HandleEventSignalDragStart);

        _display.input.EventSignalDragStop +=
            new GameDisplayEvent(HandleEventSignalDragStop);
        
        _engine.EventSignalCreated +=
            new GameEngine.GameEngineEvent(HandleEventSignalCreated);

        _engine.EventSignalRemoved +=
            new GameEngine.GameEngineEvent(HandleEventSignalRemoved);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        _display.input.EventSignalDragStart -=
            new GameDisplayEvent(HandleEventSignalDragStart);

        _display.input.EventSignalDragStop -=
            new GameDisplayEvent(HandleEventSignalDragStop);

        _engine.EventSignalCreated -=
            new GameEngine.GameEngineEvent(HandleEventSignalCreated);

        _engine.EventSignalRemoved -=
            new GameEngine.GameEngineEvent(HandleEventSignalRemoved);
    }

    void HandleEventSignalCreated(GameEngine sender, Signal signal)
    {
        // All four pairs are checked again because the handler does not look at which transceivers
        // the changed signal joins.
        CheckSignals(_spriteArrow1, "t1", "t2");
        CheckSignals(_spriteArrow2, "t2", "t3");
        CheckSignals(_spriteArrow3, "t3", "t4");
        CheckSignals(_spriteArrow4, "t4", "t1");
    }

    void HandleEventSignalRemoved(GameEngine sender, Signal signal)
    {
        CheckSignals(_spriteArrow1, "t1", "t2");
        CheckSignals(_spriteArrow2, "t2", "t3");
        CheckSignals(_spriteArrow3, "t3", "t4");
        CheckSignals(_spriteArrow4, "t4", "t1");
    }

    /// <summary>
    /// Direction does not matter: t2→t1 hides the same arrow as t1→t2. For example, with signals
    /// t1→t2 and t3→t2, arrows 1 and 2 are deactivated while arrows 3 (t3-t4) and 4 (t4-t1) fade
    /// in.
    /// </summary>
    void CheckSignals(tk2dSprite sprite, string t1, string t2)
    {
        bool show = true;

        // The loop ends at the first signal joining the pair because show turns false; with no
        // signals at all, every arrow is shown.
        for (int i = 0, j = _engine.signals.Count; i < j && show; i++)
        {
            Signal signal = _engine.signals[i];
            Transceiver from = signal.from as Transceiver;
            Transceiver to = signal.to as Transceiver;

            if ((from.lookupTag == t1 && to.lookupTag == t2) ||
                (from.lookupTag == t2 && to.lookupTag == t1))
            {
                show = false;
            }
        }

        if (show)
        {
            // A shown arrow restarts from alpha 0 on every check, so an arrow that is already
            // visible blinks back in on each signal change.
            sprite.gameObject.SetActive(true);
            sprite.color = sprite.color.SetAlpha(0);
            HOTween.Kill(sprite);
            HOTween.To(sprite, 0.3f, new TweenParms()
               .Prop("color", sprite.color.SetAlpha(1))
               .Ease(EaseType.EaseOutQuad));
        }
        else
        {
            // A pair that is already joined loses its arrow at once, with no fade.
            sprite.gameObject.SetActive(false);
        }
    }
    
    void HandleEventSignalDragStart(GameDisplay sender)
    {
        HOTween.Kill(_spriteArrow1);
        HOTween.Kill(_spriteArrow2);
        HOTween.Kill(_spriteArrow3);
        HOTween.Kill(_spriteArrow4);

        HOTween.To(_spriteArrow1, 0.3f, new TweenParms()
           .Prop("color", _spriteArrow1.color.SetAlpha(0))
           .Ease(EaseType.EaseInQuad));
        HOTween.To(_spriteArrow2, 0.3f, new TweenParms()
           .Prop("color", _spriteArrow2.color.SetAlpha(0))
           .Ease(EaseType.EaseInQuad));
        HOTween.To(_spriteArrow3, 0.3f, new TweenParms()
           .Prop("color", _spriteArrow3.color.SetAlpha(0))
           .Ease(EaseType.EaseInQuad));
        HOTween.To(_spriteArrow4, 0.3f, new TweenParms()
           .Prop("color", _spriteArrow4.color.SetAlpha(0))
           .Ease(EaseType.EaseInQuad));
    }

    void HandleEventSignalDragStop(GameDisplay sender)
    {
        // All four arrows tween to alpha 1 here, including any that CheckSignals deactivated;
        // those stay inactive until the next check shows them.
        HOTween.Kill(_spriteArrow1);
        HOTween.Kill(_spriteArrow2);
        HOTween.Kill(_spriteArrow3);
        HOTween.Kill(_spriteArrow4);

        HOTween.To(_spriteArrow1, 0.3f, new TweenParms()
           .Prop("color", _spriteArrow1.color.SetAlpha(1))
           .Ease(EaseType.EaseOutQuad));
        HOTween.To(_spriteArrow2, 0.3f, new TweenParms()
           .Prop("color", _spriteArrow2.color.SetAlpha(1))
           .Ease(EaseType.EaseOutQuad));
        HOTween.To(_spriteArrow3, 0.3f, new TweenParms()
           .Prop("color", _spriteArrow3.color.SetAlpha(1))
           .Ease(EaseType.EaseOutQuad));
        HOTween.To(_spriteArrow4, 0.3f, new TweenParms()
           .Prop("color", _spriteArrow4.color.SetAlpha(1))
           .Ease(EaseType.EaseOutQuad));
        
    }

}
