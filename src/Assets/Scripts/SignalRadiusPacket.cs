/*
 * Spreads dot sprites along an arc of a circle, adding and removing them with the same animations
 * as a straight row. SetAmount changes the dot list and SetRadius sets the circle. Both then call
 * AlignDots, which does nothing until the radius is positive.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class SignalRadiusPacket : MonoBehaviour
{

	private const float kDotWidth = 11.0f;

	private int _lastAmount = 0;

	private List<tk2dSprite> _dots = null;

	private float _radius = 0.0f;
	private float _angleOffset = 0.0f;

	protected void Awake()
	{
		if (_dots != null) { return; } // If already initialised by SetAmount

		_lastAmount = -1;
		_dots = new List<tk2dSprite>();

		_angleOffset = 45.0f;
	}

	public void SetRadius(float radius, float angleOffset, GameDisplay display)
	{
		// The radius is padded outward by a GUI length taken from the display.
		_radius = radius + display.GetGUIPixelLength(4.2000003f);
		_angleOffset = angleOffset;
		AlignDots();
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
				GameObject.Destroy(dot.gameObject, 0.3f);
				_dots.RemoveAt(0);
			}

			// Add some dots
			int added = 0;
			while (_dots.Count < amount)
			{
				tk2dSprite dot = UtilsGeneric.InstantiateResource<tk2dSprite>("Prefabs/Game/Display/PrefabSignalRadiusPacketDot");
				dot.color = color;
				dot.transform.parent = transform;
				// These straight-line positions stay in place until a radius is set.
				dot.transform.localPosition = new Vector3(_dots.Count * kDotWidth, 0.0f, 0.0f);
				HOTween.From(dot.transform, 0.3f, new TweenParms()
					.Prop("localScale", Vector3.zero)
					.Ease(EaseType.EaseOutBack)
					.Delay(added * 0.2f));
				_dots.Add(dot);
				added++;
			}

			_lastAmount = amount;
			AlignDots();
		}
	}

	private void AlignDots()
	{
		if (_radius <= 0.0f || _dots.Count == 0) { return; }

		// a is the centre angle whose chord equals the dot width: at radius 11 it is 2·asin(0.5),
		// which is 60 degrees.
		float a = 2.0f * Mathf.Asin(kDotWidth / (2.0f * _radius));
		// The start angle steps back from the offset by half of count times a, and each later dot
		// adds a.
		float angle = _angleOffset * Mathf.Deg2Rad - (_dots.Count * a * 0.5f);

		for (int i = 0, count = _dots.Count; i < count; i++)
		{
			tk2dSprite dot = _dots[i];

			float dotX = Mathf.Cos(angle) * _radius;
			float dotY = Mathf.Sin(angle) * _radius;
			// If the radius is less than half the dot width, Asin gets an argument above one and
			// returns NaN, so the dots keep their old positions.
			if (!float.IsNaN(dotX) && !float.IsNaN(dotY))
			{
				dot.transform.localPosition = new Vector3(dotX, dotY, 0.0f);
			}

			angle += a;
		}
	}
}
