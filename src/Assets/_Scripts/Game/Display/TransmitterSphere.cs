/*
 * Shows a transmitter sphere that fades its shader alpha when availability changes and plays press
 * or release animations when activation changes. HOTween animates the colorAlpha property by name,
 * and its setter writes each value into the material.
 */
using UnityEngine;
using Holoville.HOTween;

public class TransmitterSphere : MonoBehaviour
{
    private bool _available;
    private bool _activated;

    private Holoville.HOTween.Tweener _colorTween;
    private Holoville.HOTween.Tweener _shakeTween;

    private float _colorAlpha;

    private Vector3 _positionStart;
    public float colorAlpha
    {
        get
        {
            return _colorAlpha;
        }
        set
        {
            _colorAlpha = value;
            // Each assignment, including every tween step, pushes the value to the shader's
            // _DrawAlpha.
            renderer.material.SetFloat("_DrawAlpha", _colorAlpha);
        }
    }

    protected void Start()
    {
        colorAlpha = 1f;
        _available = true;
    }

    public void Shake()
    {
    }

    public void ToggleAvailable(bool available)
    {
        // Fades to 0.3 alpha when it becomes unavailable and back to 1 when available again, over
        // 0.3 s. The previous tween is killed first so the two fades never fight.
        if (_available && !available)
        {
            if (_colorTween != null)
                _colorTween.Kill();
            _colorTween = Holoville.HOTween.HOTween.To(this, 0.3f, 
                new Holoville.HOTween.TweenParms().
                Prop("colorAlpha", 0.3f).
                Ease(EaseType.EaseInOutQuad));
            _available = false;
        }
        else if (!_available && available)
        {
            if (_colorTween != null)
                _colorTween.Kill();
            _colorTween = Holoville.HOTween.HOTween.To(this, 0.3f,
                new Holoville.HOTween.TweenParms().
                Prop("colorAlpha", 1f).
                Ease(EaseType.EaseInOutQuad));
            _available = true;
        }
    }
    public void ToggleActivated(bool activated)
    {
        // Repeated calls with the same state do nothing, so clips are not restarted.
        if (_activated == activated)
            return;

        _activated = activated;

        if (_activated)
        {
            animation.CrossFade("AnimComponentMouseDown", 0.1f);
        }
        else
        {
            animation.CrossFade("AnimComponentMouseUp", 0.1f);
        }
    }
}
