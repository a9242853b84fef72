/*
 * Tints a meter pair and a spinner pair of sprites with the colors of a source and a target
 * element group, shows one pair or the other, flashes the meter sprites with a sound, and spins
 * the spinner container every frame. Setup must run first, because it finds and caches the child
 * transforms and sprites.
 */
using UnityEngine;
using Holoville.HOTween;

public class ConvertMeter : MonoBehaviour 
{
	private Transform _containerMeter;
	private Transform _containerSpinner;

	private tk2dSprite _spriteMeterLeft;
	private tk2dSprite _spriteMeterRight;

	private tk2dSprite _spriteSpinnerLeft;
	private tk2dSprite _spriteSpinnerRight;

	public float rotateSpeed = 14;

	public void Setup(ElementGroup from, ElementGroup to, bool isSet = false)
	{
		// The child lookup runs only on the first call; later calls just recolor and toggle.
		if(_spriteMeterLeft == null)
		{
			_containerMeter = transform.FindChild("ContainerMeter");
			_containerSpinner = transform.FindChild("ContainerSpinner");

			_spriteMeterLeft = _containerMeter.FindChild("SpriteLeft").GetComponent<tk2dSprite>();
			_spriteMeterRight = _containerMeter.FindChild("SpriteRight").GetComponent<tk2dSprite>();

			_spriteSpinnerLeft = _containerSpinner.FindChild("SpriteLeft").GetComponent<tk2dSprite>();
			_spriteSpinnerRight = _containerSpinner.FindChild("SpriteRight").GetComponent<tk2dSprite>();
		}
		_spriteMeterLeft.color = GameDefs.GetColorForGroup(from);
		_spriteMeterRight.color = GameDefs.GetColorForGroup(to);

		_spriteSpinnerLeft.color = GameDefs.GetColorForGroup(from);
		_spriteSpinnerRight.color = GameDefs.GetColorForGroup(to);

		// With isSet true the meter shows and the spinner hides; with false it is the reverse.
		_containerMeter.gameObject.SetActive(isSet);
		_containerSpinner.gameObject.SetActive(!isSet);
	}

	public void PlayParticles(bool mode1)
	{
		// Stops running tweens on both sprites so that a repeated call does not stack a second
		// flash.
		HOTween.Kill(_spriteMeterLeft);
		HOTween.Kill(_spriteMeterRight);

		// Six yoyo loops of 0.05 s fade alpha to zero and back three times over 0.3 s; the right
		// sprite starts 0.2 s later.
		HOTween.To(_spriteMeterLeft, 0.05f, new TweenParms().Prop("color", UtilsColor.SetAlpha(_spriteMeterLeft.color, 0)).Ease(EaseType.Linear).Loops(6, LoopType.Yoyo));
		HOTween.To(_spriteMeterRight, 0.05f, new TweenParms().Prop("color", UtilsColor.SetAlpha(_spriteMeterRight.color, 0)).Ease(EaseType.Linear).Loops(6, LoopType.Yoyo).Delay(0.2f));

		GameAudio.instance.PlaySwapper(mode1);
	}

	protected void Update()
	{
		// Scaling by deltaTime makes rotateSpeed degrees per second about the z axis, so 14 gives
		// about 7 degrees in half a second.
		_containerSpinner.Rotate(Vector3.forward, rotateSpeed * Time.deltaTime);
	}
}
