/*
 * Keeps a row of dot sprites matching a requested count, shrinking old dots away from the front
 * and popping new ones in at the end. SetAmount changes the list, then UpdateWidth centres the row
 * and sizes or fades the background. SetAmount may run before Unity calls Awake, so it initialises
 * the fields itself.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class SignalPacket : MonoBehaviour
{

	private const float kDotWidth = 9.0f;

	private int _lastAmount = 0;

	private List<tk2dSprite> _dots = null;
	private Transform _containerDots = null;
	private tk2dSlicedSprite _spriteBg = null;

	public int currentAmount { get { return _lastAmount; } }
	public float width { get; private set; }

	protected void Awake()
	{
		// Without this guard, a later engine call to Awake would reset the list and lose dots made
		// by an earlier SetAmount.
		if (_dots != null) { return; } // If already initialised by SetAmount

		// Starting at -1 makes the first SetAmount count as a change, even for zero.
		_lastAmount = -1;
		_dots = new List<tk2dSprite>();
		_containerDots = transform.FindChild("ContainerDots");
		_spriteBg = transform.FindChild("SpriteBg").GetComponent<tk2dSlicedSprite>();
		_spriteBg.dimensions = new Vector2(0.0f, 0.0f);
	}

	public void SetAmount(int amount, Color color)
	{
		if (_dots == null) { Awake(); }

		if (amount != _lastAmount)
		{
			// Remove some dots
			while (_dots.Count > amount && _dots.Count > 0)
			{
				Transform dot = _dots[0].transform;
				HOTween.Kill(dot);
				HOTween.To(dot, 0.3f, new TweenParms()
					.Prop("localScale", Vector3.zero)
					.Ease(EaseType.EaseInBack));
				// Destruction waits the same 0.3 seconds so the shrink finishes first, but the dot
				// leaves the list at once.
				GameObject.Destroy(dot.gameObject, 0.3f);
				_dots.RemoveAt(0);
			}

			// Add some dots
			int added = 0;
			while (_dots.Count < amount)
			{
				tk2dSprite dot = UtilsGeneric.InstantiateResource<tk2dSprite>("Prefabs/Game/Display/PrefabPacketMeterPacket");
				dot.color = color;
				dot.gameObject.layer = GameDefs.kLayerGameGUI; // Strangely to have to explicitly set this in code...
				dot.transform.parent = _containerDots;
				dot.transform.localPosition = new Vector3(_dots.Count * kDotWidth, 0.0f, 0.0f);
				// Each new dot starts 0.2 seconds after the previous one, so three new dots begin
				// at 0, 0.2 and 0.4 seconds.
				HOTween.From(dot.transform, 0.3f, new TweenParms()
					.Prop("localScale", Vector3.zero)
					.Ease(EaseType.EaseOutBack)
					.Delay(added * 0.2f));
				_dots.Add(dot);
				added++;
			}

			// Realign any dots after
			for (int i = added, count = _dots.Count; i < count; i++)
			{
				// After removals only, added is zero, so every remaining dot shifts left to close
				// the gap at the front.
				tk2dSprite dot = _dots[i];
				dot.transform.localPosition = new Vector3(i * kDotWidth, 0.0f, 0.0f);
			}

			_lastAmount = amount;
			UpdateWidth();
		}
	}
	public void UpdateWidth(bool force = false)
	{
		width = _dots.Count * kDotWidth;

		// Four dots sit at 0, 9, 18 and 27, so the container moves by -13.5 to centre them.
		if (_lastAmount > 0) { _containerDots.transform.localPosition = new Vector3(-(Mathf.Max(0, _lastAmount - 1) * kDotWidth) * 0.5f, 0.0f, 0.0f); }

		if (force)
		{
			_spriteBg.color = UtilsColor.SetAlpha(_spriteBg.color, 0.0f);
		}
		else if(_lastAmount == 0)
		{
			// The fade starts after 0.1 seconds, and HandleFadeComplete then hides the background.
			HOTween.Kill(_spriteBg);
			HOTween.To(_spriteBg, 0.3f, new TweenParms()
				.Prop("color", UtilsColor.SetAlpha(_spriteBg.color, 0.0f))
				.Ease(EaseType.EaseInQuad)
				.OnComplete(HandleFadeComplete)
				.Delay(0.1f));
		}
		else
		{
			HOTween.Kill(_spriteBg);
			_spriteBg.color = UtilsColor.SetAlpha(_spriteBg.color, 1.0f);
			_spriteBg.gameObject.SetActive(true);
			// Four dots give a width of 36, so the background is 46 by 16. It is never narrower
			// than 16.
			_spriteBg.dimensions = new Vector2(Mathf.Max(16.0f, width + 10.0f), 16.0f);
		}
	}
	private void HandleFadeComplete()
	{
		_spriteBg.gameObject.SetActive(false);
	}
}
