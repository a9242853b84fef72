/*
 * Shows a lock with a two-digit star or level counter tinted with a world colour, and animates its
 * removal. Setup must run before the stars setter, which writes to the text mesh it caches; Unlock
 * plays the attached animation, counts down to zero and can destroy the object.
 */
using UnityEngine;

using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;

public class ComponentLock : MonoBehaviour
{

    public bool destroyOnUnlock = true;

    private tk2dTextMesh _textCount;
    private int _stars;

    public ComponentStar star { get; set; }

    public int stars {
        get {
            return _stars;
        }
        set {
            _stars = value;
            // Format "00" pads to two digits: 5 shows as "05", while 120 stays "120".
            _textCount.text = _stars.ToString("00");
            _textCount.Commit();
        }
    }

    public void Setup(WorldVO world)
    {
        Setup(world.starsToUnlock, world.buttonColor);
    }

    public void Setup(int target, Color color, bool isLevelCount = false)
    {
        // hook
        _textCount = transform.FindChild("Content/TextMesh").GetComponent<tk2dTextMesh>();
        star = transform.FindChild("Content/PrefabStar").GetComponent<ComponentStar>();

        // set stars
        stars = target;

        // toggle star icon
        if(isLevelCount)
        {
            star.gameObject.SetActive(false);
            transform.FindChild("Content/SpriteLevelComplete").gameObject.SetActive(true);
        }

        // color
        tk2dSprite locked = transform.FindChild("Locked").GetComponent<tk2dSprite>();
        tk2dSprite unlocked = transform.FindChild("Unlocked").GetComponent<tk2dSprite>();
        locked.color = color;
        unlocked.color = color;

        // hide unlocked
        unlocked.gameObject.SetActive(false);
    }

    public void Unlock(int trophyIndex = 0)
    {
        // anims
        animation.Play();
        // HOTween drives the public stars property by name, so every step passes through its
        // setter and updates the text.
        HOTween.To(this, 0.5f, new TweenParms().Prop("stars", 0).Ease(EaseType.Linear).Delay(0.2f));

        // audio
        MenuAudio.instance.PlayUnlock(0f, trophyIndex);

        // destroy
        if(destroyOnUnlock) Destroy(gameObject, animation.clip.length);

    }

    private void HideLock()
    {
    }

}
