/*
 * Drives the on-screen line for one signal, writing its state each frame into the shared
 * display.signals renderer through an allocation ID taken in the constructor and released in
 * Destroy. The line grows from the source at speedStart; once UpdatePosition reports the renderer
 * finished, Step spawns a SignalPacket label at a spot clear of crossing signals and eases speed
 * to speedNormal. SetAmount, highlighting and hiding adjust the packet, flicker frame and line
 * colour, and Reanimate restarts the growth when the amount rises. Callers keep calling
 * UpdatePosition and Step until Remove ends the lifecycle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

public class SignalDisplay
{
	/// <summary>
	/// _position wraps at half of float.MaxValue so it can grow forever without reaching infinity.
	/// </summary>
	const float kFloatWrap = float.MaxValue / 2;

	public Signal signal { get; private set; }
	public bool active { get; private set; }
	public SignalPacket packet { get; private set; }

	private GameDisplay _display;
	public Color32 lineColor { get; set; }
	public float lineSize { get; set; }
	public float speed { get; set; }

	private Vector3 _from;
	private Vector3 _to;
	private Vector3 _toMid;
	private int _allocationID;

	private float _position;
	private float _angle;
	private bool _hasFinished;
	private int _amount;
	private int _lastAmount;
	private SignalTypeVO _vo;
	private bool _finished;
	private bool _highlighted;
	private bool _positionLocked;

	private bool _hasInfoTarget;
	private int _highlightedFrame;

	private Tweener _tweenInfoTarget;
	private IEnumerator _routineFlicker;

	public float animationTime
	{
		// Seconds for the line to reach the destination's edge at start speed.
		get { return Vector2.Distance(_from, _toMid) / _vo.speedStart; }
	}

	public SignalDisplay(GameDisplay display, Signal signal, bool prewarm = false)
	{
		this.signal = signal;
		active = true;

		_display = display;
		_highlightedFrame = -1;

		lineColor = GameDefs.GetColorForGroup(signal.group);
		lineSize = 1;

		_from = _display.GetGUIPosition(signal.from.transform.position);
		_to = _display.GetGUIPosition(signal.to.transform.position);
		_toMid = _to;

		// Ray tests trim endpoints to element edges: _from is trimmed with a flag that is false
		// for a CellTransmitter source, _toMid is trimmed, and _to keeps the destination centre.
		_display.RayTestElement(_from, _to, signal.from as AbstractElement, ref _from, !(signal.from is CellTransmitter));
		_display.RayTestElement(_from, _to, signal.to as AbstractElement, ref _toMid, false);

		_from.z = 44f;
		_to.z = 44f;
		_toMid.z = 44f;

		_amount = 0;
		// -1 marks no amount seen yet, so the first SetAmount cannot trigger Reanimate.
		_lastAmount = -1;
		_vo = DataController.GetSignalForType(signal.group.ToString());
		_hasFinished = false;

		speed = _vo.speedStart;
		_position = 0;
		_angle = Mathf.Atan2(_to.y - _from.y, _to.x - _from.x);

		_allocationID = display.signals.AllocateSignal(display, this, _vo, _from, _to);

		if(prewarm)
		{
			speed = _vo.speedNormal;
			_hasFinished = true;
			// Prewarm starts far along with _hasFinished set, so the line appears complete and
			// Step spawns no packet until Reanimate clears it.
			_position = 60000;
		}
	}

	private void Destroy()
	{
		_display.signals.ReleaseSignal(_allocationID);

		signal = null;
		active = false;

		if(packet != null)
			UnityEngine.Object.Destroy(packet.gameObject);
	}

	public void SetAmount(int amount)
	{
		_amount = signal.IsRemoved ? 0 : amount;

		if(packet != null)
		{
			packet.SetAmount(_amount, GameDefs.GetColorForGroup(signal.group));
			// Only a rise after a recorded amount replays the growth, for example 2 to 3.
			if(!signal.IsRemoved && _lastAmount > -1 && _amount > _lastAmount)
				Reanimate();
		}

		_lastAmount = _amount;
	}

	public void ToggleHide(bool hidden)
	{
		if(hidden)
		{
			SetAmount(0);
			Color32 lc = lineColor;
			lc.a = 0;
			HOTween.Kill(this);
			HOTween.To(this, 1f, new TweenParms().Prop("lineColor", lc).Ease(EaseType.EaseInQuad));
		}
		else
		{
			// Unhiding jumps straight to the finished state at normal speed without spawning a
			// packet.
			_finished = true;
			_hasFinished = true;
			_position = 6000;
			speed = _vo.speedNormal;
			Color32 lc = lineColor;
			lc.a = 255;
			HOTween.Kill(this);
			HOTween.To(this, 0.5f, new TweenParms().Prop("lineColor", lc).Ease(EaseType.EaseOutQuad));
		}
	}

	public void Deactivate()
	{
	    SetAmount(0);
		Color32 lc = lineColor;
		// Fades to the empty-signal alpha, kAlphaSignalEmpty as a fraction of 255.
		lc.a = (byte)(255.0f * GameDefs.kAlphaSignalEmpty);
		HOTween.Kill(this);
		HOTween.To(this, 0.3f, new TweenParms().Prop("lineColor", lc).Ease(EaseType.EaseInQuad));
	}

	public void Remove(bool prewarm)
	{
		SetAmount(0);
		if(!prewarm)
			HOTween.To(this, 0.3f, new TweenParms().Prop("lineSize", 0f).Ease(EaseType.EaseInQuad).Delay(0.3f).OnComplete(Destroy));
		else
			Destroy();
	}

	public void UpdatePosition(float deltaTime)
	{
		// The renderer gets the position before it advances; its finished flag is kept only while
		// the position is unlocked.
		bool finished = _display.signals.UpdateSignal(_allocationID, _position, lineColor, lineSize, _highlightedFrame);
		
		if(!_positionLocked)
		{
			_position = (_position + speed * deltaTime) % kFloatWrap;
			_finished = finished;
		}
	}

	public void ToggleHighlight(bool active, float delay)
	{
		// Repeated calls with the same state are ignored; a change restarts the flicker coroutine.
		if(_highlighted == active)
			return;
		
		_highlighted = active;
		
		if(_routineFlicker != null)
			_display.StopCoroutine(_routineFlicker);
		_routineFlicker = RoutineFlicker(delay);
		_display.StartCoroutine(_routineFlicker);
	}

	public void Reanimate()
	{
		if(_positionLocked)
			return;
		_display.StopCoroutine(RoutineReanimate());
		_display.StartCoroutine(RoutineReanimate());
	}

	public void Step()
	{
		if(_positionLocked)
			return;

		// Runs once per growth: the first Step after the renderer reports the line finished.
		if(_finished && !_hasFinished)
		{
			if(packet == null)
			{
				packet = UtilsGeneric.InstantiateResource<SignalPacket>("Prefabs/Game/Display/PrefabSignalPacket");
				packet.transform.position = GetPacketPosition() + new Vector3(0, 0, -26f);
				packet.transform.localEulerAngles = new Vector3(0, 0, _angle * Mathf.Rad2Deg);
				
				if(_amount > 0)
					packet.SetAmount(_amount, GameDefs.GetColorForGroup(signal.group));
				else
					packet.UpdateWidth(true);
			}

			_hasFinished = true;
			HOTween.To(this, _vo.speedChangeTime, new TweenParms().Prop("speed", _vo.speedNormal).Ease(EaseType.Linear));
		}
	}

	private IEnumerator RoutineFlicker(float delay)
	{
		var mode = _highlighted;
		// Wave signals use a different highlight frame from other groups.
		var target = signal.group == ElementGroup.Wave ? 12 : 11;
		yield return new WaitForSeconds(delay);

		// Does nothing if the highlight was toggled again during the delay.
		if(mode == _highlighted)
		{
			_highlightedFrame = _highlighted ? target : -1;

			// Six toggles 0.02 s apart; an even count ends on the state it began with, unless the
			// highlight changes midway.
			for(var i = 0; i < 6 && mode == _highlighted; i++)
			{
				if(mode == _highlighted)
					_highlightedFrame = _highlightedFrame == target ? -1 : target;
				yield return new WaitForSeconds(0.02f);
			}
		}
	}

	private IEnumerator RoutineReanimate()
	{
		// Locks the position and blinks it between 0 and its current value six times, ending on
		// the current value, then resets the line to grow again from the start.
		var currentPos = _position;
		var active = true;
		_positionLocked = true;
		for(var i = 0; i < 6; i++) 
		{
			_position = active ? 0 : currentPos;
			active = !active;
			yield return new WaitForSeconds(0.02f);
		}
		HOTween.Kill(this);
		_finished = false;
		_hasFinished = false;
		speed = _vo.speedStart;
		_position = 0;

		_display.signals.ResetFinished(_allocationID);

		// Stays locked for two more frames, so UpdatePosition writes position 0 before advancing
		// and reading the finished flag again.
		yield return null;
		yield return null;
		_positionLocked = false;
	}

	private Vector3 GetPacketPosition()
	{
		bool isMid = false;

		List<float> intersections = new List<float>();
		// Crossing points are stored as fractions along this signal, with the endpoints 0 and 1
		// included.
		intersections.Add(0);
		intersections.Add(1);

		for(int i = 0, total = _display.engine.signals.Count; i < total; i++)
		{
			Signal cSignal = _display.engine.signals[i];

			if(cSignal == signal)
				continue;

			float intersection = -1;


			if(UtilsMath.LineIntersectionDelta(signal.from.transform.position, signal.to.transform.position, cSignal.from.transform.position, cSignal.to.transform.position, out intersection))
			{
				intersections.Add(intersection);

				// A crossing within 0.35 to 0.65 counts as near the middle.
				if(Mathf.Abs(intersection - 0.5f) <= 0.15f)
					isMid = true;
			}
		}

		if(intersections.Count > 2 && isMid)
		{
			// Samples fractions 0.1 to 0.9 and picks the one farthest from its nearest crossing,
			// earliest on ties. Example: one crossing at 0.5 gives best distance 0.2, first at
			// 0.2.
			int total = 10;
			float bestDistance = float.MinValue;
			int bestIntersection = -1;

			int j = 0;
			int sTotal = intersections.Count;

			for(int i = 1; i < total; i++)
			{
				float delta = (float)i / (float)total;

				float compareIntersection = float.MaxValue;

				for(j = 0; j < sTotal; j++)
				{
					float otherIntersection = intersections[j];
					float dif = Mathf.Abs(otherIntersection - delta);
					if(dif < compareIntersection)
					{
						compareIntersection = dif;
					}
				}
				
				if(compareIntersection > bestDistance)
				{
					bestDistance = compareIntersection;
					bestIntersection = i;
				}
			}

			return Vector3.Lerp(_from, _toMid, (float)bestIntersection / (float)total);
		}
		else
		{
			// With no crossing near the middle, the packet sits at the line's midpoint.
			return Vector3.Lerp(_from, _toMid, 0.5f);
		}

	}
}
