/*
 * Shows one objective row: a label, an icon and a star marking completion, with particles around
 * the star. Setup picks the state: a just-completed, unlocked row runs RoutineStarSequence, which
 * swaps the icon for the star after a delay; otherwise the loop particles start at once unless the
 * row is both locked and just completed. Particles are created once, lazily, and parented to the
 * star.
 */
using UnityEngine;
using System.Collections;

using Holoville.HOTween;

public class ComponentObjective : MonoBehaviour
{

    private ParticleSystem _appear;
    private ParticleSystem _loop;

    private ComponentStar _star;

    public void Setup(ObjectiveVO objective, LevelVO level, bool justCompleted, bool locked, float delay = 0)
    {
        // cache
        tk2dTextMesh textLabel = transform.FindChild("TextLabel").GetComponent<tk2dTextMesh>();
        tk2dSprite icon = transform.FindChild("SpriteIcon").GetComponent<tk2dSprite>();
        _star = transform.FindChild("PrefabStar").GetComponent<ComponentStar>();

        // start
        if(objective == null)
        {
            // complete target
            _star.gameObject.SetActive(PlayerController.IsLevelComplete(level) && (!locked || !justCompleted));
        }
        else
        {
            // default
            _star.gameObject.SetActive(PlayerController.IsObjectiveComplete(objective) && (!locked || !justCompleted));

            // copy
            textLabel.text = objective.copy;
            textLabel.Commit();
        }

        // animation sequence
        if(justCompleted && !locked) 
        {
            // The coroutine runs to its first yield right here, turning the icon on and the star
            // off before the toggle below, so the icon shows during the delay.
            StartCoroutine(RoutineStarSequence(icon, delay));
        }
        else if(!locked || !justCompleted)
        {
            CreateParticles();
            _loop.Play();
        }

        // toggle reveal
        icon.gameObject.SetActive(!_star.gameObject.activeSelf);
    }

    private void CreateParticles()
    {
        // _appear doubles as the created flag, so repeated calls reuse one particle instance.
        if(_appear == null) 
        {
            Transform containerParticles = UtilsGeneric.InstantiateResource("Prefabs/View/Components/PrefabStarParticles");
            containerParticles.parent = _star.transform;
            containerParticles.localPosition = Vector3.zero;
            containerParticles.localRotation = Quaternion.identity;
            _appear = containerParticles.FindChild("ParticlesOnAppear").particleSystem;
            _loop = containerParticles.FindChild("ParticlesLoop").particleSystem;
        }
    }

    private IEnumerator RoutineStarSequence(tk2dSprite icon, float delay)
    {
        // cache
        Vector3 starScale = _star.transform.localScale;

        // setup
        icon.gameObject.SetActive(true);
        CreateParticles();
        _star.transform.localScale = Vector3.zero;
        _star.gameObject.SetActive(false);

        // hold
        yield return new WaitForSeconds(delay);
        MenuAudio.instance.PlayStarAward();
        _star.gameObject.SetActive(true);

        // anims
        HOTween.To(icon, 0.3f, new TweenParms().Prop("color", UtilsColor.SetAlpha(icon.color, 0)).Ease(EaseType.EaseInQuad));
        HOTween.To(_star.transform, 0.3f, new TweenParms().Prop("localScale", starScale).Ease(EaseType.EaseOutBack));

        // play
        yield return new WaitForSeconds(0.2f);
        _appear.Play();

        // star sparkles
        yield return new WaitForSeconds(0.1f);
        _loop.Play();
    }
}
