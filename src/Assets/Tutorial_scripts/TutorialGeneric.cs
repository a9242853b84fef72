/*
 * Attaches fade-out and resolution handling to every tk2dTextMesh and tk2dSprite found on this
 * object's direct children. OnCreate collects them, records each text's starting world position in
 * a list parallel to the text list, and passes each text to MoveToGUI. On a resolution change,
 * every text goes back to its recorded start before MoveToGUI runs again. On level completion, all
 * collected texts and sprites fade to transparent.
 */
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

public class TutorialGeneric : AbstractTutorialDisplay
{
    /// <summary>
    /// Each entry's starting position sits at the same index in _textStart.
    /// </summary>
    List<tk2dTextMesh>
        _text;

    List<Vector3>
        _textStart;

    List<tk2dSprite>
        _sprites;


    protected override void OnCreate()
    {
        _engine.EventLevelComplete +=
            new GameEngine.GameEngineEvent(EventLevelComplete);

        _text = new List<tk2dTextMesh>();
        _textStart = new List<Vector3>();
        _sprites = new List<tk2dSprite>();

        tk2dTextMesh text;
        tk2dSprite sprite;
        // A child holding both a text mesh and a sprite is added to both lists.
        foreach (Transform child in transform)
        {
            text = child.GetComponent<tk2dTextMesh>();
            sprite = child.GetComponent<tk2dSprite>();

            if (text != null)
            {
                _text.Add(text);
                // The position is stored before MoveToGUI, so AlignComponents can always start
                // over from it.
                _textStart.Add(text.transform.position);
                MoveToGUI(text);
            }

            if (sprite != null)
            {
                _sprites.Add(sprite);
            }
        }

        ApplicationController.EventResolutionChanged +=
            new ApplicationController.ApplicationControllerEvent(HandleEventResolutionChanged);
    }

    void HandleEventResolutionChanged(ApplicationController sender)
    {
        AlignComponents();
    }

    protected virtual void AlignComponents()
    {
        tk2dTextMesh text;
        for (int i = 0, j = _text.Count; i < j; i++)
        {
            text = _text[i];
            // Restoring the start first means each resolution change repositions from the same
            // origin rather than from the previous result.
            text.transform.position = _textStart[i];
            MoveToGUI(text);
        }
    }

    void EventLevelComplete(GameEngine sender, Signal signal)
    {
        // One-shot: the handler removes itself, so the fade runs only on the first completion.
        _engine.EventLevelComplete -= new GameEngine.GameEngineEvent(EventLevelComplete);

        foreach (tk2dTextMesh text in _text)
        {
            // Killing existing tweens first keeps an earlier tween from fighting this fade over
            // the color.
            HOTween.Kill(text);
            HOTween.To(text, 0.4f, new TweenParms()
                .Prop("color", text.color.SetAlpha(0))
                .Ease(EaseType.EaseInQuad)
                .OnUpdate(text.Commit));
        }

        foreach (tk2dSprite sprite in _sprites)
        {
            HOTween.Kill(sprite);
            HOTween.To(sprite, 0.4f, new TweenParms()
                .Prop("color", sprite.color.SetAlpha(0))
                .Ease(EaseType.EaseInQuad));
        }
    }


    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Removing a delegate that is no longer attached is a no-op, so this is harmless after
        // EventLevelComplete has run.
        _engine.EventLevelComplete -= new GameEngine.GameEngineEvent(EventLevelComplete);
        ApplicationController.EventResolutionChanged -= new ApplicationController.ApplicationControllerEvent(HandleEventResolutionChanged);
    }
}
