/*
 * Fades a tk2dSprite in or out over 0.3 s, first killing any tween running on the sprite so the
 * two never overlap; Hide can also destroy the object 0.3 s after the call.
 */
using UnityEngine;

using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;

public class ComponentSignalIcon : MonoBehaviour
{

    private tk2dSprite _sprite;

    protected void Awake()
    {
        if(_sprite != null) return;
        _sprite = GetComponent<tk2dSprite>();
    }

    public void Show()
    {
        // Caches the sprite when Show runs before Awake.
        if(_sprite == null) Awake();
        _sprite.color = UtilsColor.SetAlpha(_sprite.color, 0);
        HOTween.Kill(_sprite);
        HOTween.To(_sprite, 0.3f, new TweenParms().Prop("color", UtilsColor.SetAlpha(_sprite.color, 1)).Ease(EaseType.EaseOutQuad));
    }

    public void Hide(float delay = 0, bool destroy = false)
    {
        HOTween.Kill(_sprite);
        HOTween.To(_sprite, 0.3f, new TweenParms().Prop("color", UtilsColor.SetAlpha(_sprite.color, 0)).Ease(EaseType.EaseInQuad).Delay(delay));
        if(destroy) Destroy(gameObject, 0.3f);
    }
}
