/*
 * Animates an information packet travelling between game elements. Setup places it on the halo of
 * its start element; MoveTo builds a waypoint path (an arc around the source halo, a straight run,
 * then a landing point or another arc around the destination halo) and tweens along it, returning
 * the duration so callers can sequence moves. JumpTo and prewarm skip animation. The radius
 * property carries state between calls: it is nonzero only while the packet rests on a transmitter
 * that is not a RadialTransmitter, and it decides whether an exit arc is drawn and whether the
 * object stays visible after a move.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

public class InformationPacketDisplay : MonoBehaviour 
{
	public const float kMoveTimeMin = 0.2f;
	public const float kMoveTimeMax = 1.3f;

	/// <summary>
	/// Seconds per move are path length divided by kSpeed (or kRemoveSpeed for removals), then
	/// clamped to kMoveTimeMin..kMoveTimeMax.
	/// </summary>
	private const float kSpeed = 8.5f;
	private const float kRemoveSpeed = 20;
	/// <summary>
	/// Angular step between arc waypoints, 4 degrees in radians.
	/// </summary>
	private const float kLoopSpeed = 4 * Mathf.Deg2Rad;


	private InformationPacket _packet;
	private AbstractElement _target;
	private InformationPacketModel _model;

	/// <summary>
	/// Halo radius around the current target; 0 means the packet sits on the element's centre and
	/// is hidden once it arrives.
	/// </summary>
	public float radius { get; set; }

	protected void Awake()
	{
		
	}

	public void Setup(InformationPacket packet, GameEngine engine, GameDisplay display)
	{
		radius = GameDefs.kHaloRadiusInfo;
		_packet = packet;
		_target = _packet.start;

		// Transmitters colour the packet by transmitter group, anything else by receiver group.
		Color color = _target is ITransmitter ? GameDefs.GetColorForGroup((_target as ITransmitter).transmitterGroup) : GameDefs.GetColorForGroup((_target as IReceiver).receiverGroup);
		_model = transform.FindChild("Information").GetComponent<InformationPacketModel>();
		_model.Setup(display, color);

		transform.position = _target.transform.position + new Vector3(Mathf.Cos(packet.angleRadians) * radius, Mathf.Sin(packet.angleRadians) * radius, 0);
		// From animates from zero up to the model's current scale.
		HOTween.From(_model.transform, 0.3f, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseOutQuad));
	}

	public void Remove(bool prewarm)
	{
		if(!prewarm)
			HOTween.To(_model.transform, 0.3f, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseInQuad));

		Destroy(gameObject, prewarm ? 0 : 0.3f);
	}


	public float JumpTo(AbstractElement to, AbstractElement from, int index, bool prewarm)
	{
		// Stops running move, scale and colour tweens so they cannot overwrite the jumped-to
		// state.
		HOTween.Kill(this);
		HOTween.Kill(transform);
		HOTween.Kill(_model);

		_target = to;
		radius = to is ITransmitter && !(to is RadialTransmitter) ? GameDefs.kHaloRadiusInfo : 0;
		_model.color = GameDefs.GetColorForGroup(_target is ITransmitter ? (_target as ITransmitter).transmitterGroup : (_target as IReceiver).receiverGroup);

		// Three outcomes: land visibly on a halo, shrink away if currently visible, or snap hidden
		// onto the centre with no animation.
		if(radius > 0)
		{
			transform.position = _target.transform.position + new Vector3(Mathf.Cos(_packet.angleRadians) * radius, Mathf.Sin(_packet.angleRadians) * radius, 0);
			transform.localScale = Vector3.zero;
			HOTween.To(transform, 0.3f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutQuad));
			gameObject.SetActive(true);
			OnMoveComplete();
			return 0.3f;
		}
		else if(gameObject.activeInHierarchy)
		{
			// The target centre is passed as a tween parameter; HandleShrinkComplete moves there,
			// restores scale and hides the object.
			HOTween.To(transform, 0.3f, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseOutQuad).OnComplete(HandleShrinkComplete, _target.transform.position));
			return 0.3f;
		}
		else
		{
			transform.position = _target.transform.position;
			transform.localScale = Vector3.one;
			gameObject.SetActive(false);
			return 0f;
		}
	}

	private void HandleShrinkComplete(TweenEvent data)
	{
		transform.position = (Vector3)((object[])data.parms)[0];
		transform.localScale = Vector3.one;
		gameObject.SetActive(false);
	}

	public float MoveTo(AbstractElement to, AbstractElement from, int index, bool prewarm, float endAngle, EaseType ease, bool isRemove = false, bool hasNext = false)
	{
		if(prewarm)
			return JumpTo(to, from, index, prewarm);

		_model.ToggleFlicker(false);
		gameObject.SetActive(true);

		Vector3 initial = from.transform.position;
		Vector3 target = to.transform.position;

		// If the packet is not already on the source, it starts at the source halo point for
		// transmitters or the source centre otherwise.
		if(from != _target)
			transform.position = from is ITransmitter ? initial + new Vector3(Mathf.Cos(_packet.angleRadians) * GameDefs.kHaloRadiusInfo, Mathf.Sin(_packet.angleRadians) * GameDefs.kHaloRadiusInfo, 0) : initial;

		List<Vector3> path = new List<Vector3>();

		float angle = _packet.angleRadians;

		// Direction of travel from source centre to destination centre.
		float finalAngle = Mathf.Atan2(target.y - initial.y, target.x - initial.x);

		Vector3 delta = new Vector3(Mathf.Cos(finalAngle) * GameDefs.kHaloRadiusInfo, Mathf.Sin(finalAngle) * GameDefs.kHaloRadiusInfo, 0);

		Vector3 lineStart = initial;
		Vector3 lineEnd = target;
		// The straight run starts and ends at halo edges for transmitters rather than at their
		// centres.
		if(from is ITransmitter)
			lineStart += delta;
		if(to is ITransmitter)
			lineEnd -= delta;

		path.Add(transform.position);

		// Uses the radius left from the previous target, so an exit arc is drawn only when leaving
		// a halo.
		if(radius > 0)
			angle = MovePathTo(path, angle, finalAngle, initial);

		// Two waypoints at 20% and 80% of the straight run; kMoveTimeMin's value doubles as the
		// 0.2 fraction.
		path.Add(Vector3.Lerp(lineStart, lineEnd, kMoveTimeMin));
		path.Add(Vector3.Lerp(lineStart, lineEnd, 0.8f));
		// From here radius describes the destination.
		radius = to is ITransmitter && !(to is RadialTransmitter) ? GameDefs.kHaloRadiusInfo : 0;

		if(radius == 0)
		{
			path.Add(target);

			// Landing on a centre drops the easing-out half so the packet arrives at speed:
			// InOutQuad becomes InQuad, OutQuad becomes Linear.
			if(ease == EaseType.EaseInOutQuad)
				ease = EaseType.EaseInQuad;
			else if(ease == EaseType.EaseOutQuad)
				ease = EaseType.Linear;
		}
		else
		{
			if(hasNext)
			{
				// With another move to follow, the packet lands on the side of the halo facing
				// back toward the source.
				_packet.angle = Mathf.Atan2(initial.y - target.y, initial.x - target.x) * Mathf.Rad2Deg;
				path.Add(target + new Vector3(Mathf.Cos(_packet.angleRadians) * radius, Mathf.Sin(_packet.angleRadians) * radius, 0));	
			}
			else
			{
				// Otherwise it arrives facing the source, then arcs around the destination halo to
				// endAngle (degrees).
				angle = finalAngle - Mathf.PI;
				finalAngle = (endAngle) * Mathf.Deg2Rad;

				MovePathTo(path, angle, finalAngle, target);
				_packet.angle = finalAngle * Mathf.Rad2Deg;
				path.Add(target + new Vector3(Mathf.Cos(_packet.angleRadians) * radius, Mathf.Sin(_packet.angleRadians) * radius, 0));
			}
		}

		float time = GetPathTime(path, isRemove);

		_target = to;
		Color32 newColor = _target is ITransmitter ? GameDefs.GetColorForGroup((_target as ITransmitter).transmitterGroup) : GameDefs.GetColorForGroup((_target as IReceiver).receiverGroup);
		HOTween.Kill(_model);
		// The colour tween is delayed so it finishes with the move.
		HOTween.To(_model, 0.3f, new TweenParms().Prop("color", newColor).Ease(EaseType.EaseOutQuad).Delay(time - 0.3f));

		if(path.Count > 1)
		{
			HOTween.Kill(transform);
			// The caller's ease shapes progress along the path; the outer tween stays linear.
			HOTween.To(transform, time, new TweenParms().Prop("position", new PlugVector3Path(path.ToArray(), ease, PathType.Linear)).Ease(EaseType.Linear).OnComplete(HandleMoveComplete));
		}
		else
		{
			OnMoveComplete();
		}

		return time;
	}

	public float RotateTo(float endAngle, float delayTime = 0, bool prewarm = false)
	{
		Vector3 position = _target.transform.position;
		List<Vector3> path = new List<Vector3>();
		
		// Arc around the current target from the packet's angle to endAngle, then a final point
		// exactly at endAngle.
		MovePathTo(path, _packet.angleRadians, endAngle * Mathf.Deg2Rad, position);
		_packet.angle = endAngle;
		path.Add(position + new Vector3(Mathf.Cos(_packet.angleRadians) * radius, Mathf.Sin(_packet.angleRadians) * radius, 0));

		if(path.Count > 1)
		{
			if(prewarm)
			{
				// Prewarm snaps to the last waypoint and reports zero time.
				transform.position = path[path.Count - 1];
			}
			else
			{
				float time = GetPathTime(path);
				HOTween.Kill(transform);
				HOTween.To(transform, time, new TweenParms().Prop("position", new PlugVector3Path(path.ToArray(), EaseType.EaseInOutQuad, PathType.Linear)).Ease(EaseType.Linear).Delay(delayTime));
			}
		}

		return prewarm ? 0 : GetPathTime(path);
	}

	private void HandleMoveComplete()
	{
		// Hides the packet after landing on a centre (radius 0).
		gameObject.SetActive(radius > 0);
		OnMoveComplete();
	}

	private void OnMoveComplete()
	{
		// Flicker is on only while the packet rests on a CellTransmitter.
		_model.ToggleFlicker(_target is CellTransmitter);
	}

	private float GetPathTime(List<Vector3> path, bool isRemove = false)
	{
		float time = 0;

		for(int i = 0, total = path.Count - 1; i < total; i++)
		{
			time += Vector2.Distance(path[i], path[i + 1]);
			// Draws each segment in the scene view for two seconds.
			Debug.DrawLine(path[i], path[i + 1], Color.green, 2f);
		}

		// Example: a 17-unit path gives 17 / 8.5 = 2 s, clamped to 1.3; a 1-unit path gives about
		// 0.12 s, raised to 0.2.
		return Mathf.Clamp(isRemove ? time / kRemoveSpeed : time / kSpeed, kMoveTimeMin, kMoveTimeMax);
	}

	/// <summary>
	/// Appends arc waypoints at the current radius around c, stepping from current toward target,
	/// and returns the last angle reached.
	/// </summary>
	private float MovePathTo(List<Vector3> path, float current, float target, Vector3 c)
	{
		// Turns positive when target is more than 1 degree ahead, negative otherwise; stepping
		// stops within 10 degrees. Example: 0 to 90 degrees adds 20 points and returns 80 degrees.
		int sign = Mathf.DeltaAngle(current * Mathf.Rad2Deg, target * Mathf.Rad2Deg) > 1 ? 1 : -1;
		while(Mathf.Abs(Mathf.DeltaAngle(current * Mathf.Rad2Deg, target * Mathf.Rad2Deg)) > 10)
		{
			current += kLoopSpeed * sign;
			path.Add(c + new Vector3(Mathf.Cos(current) * radius, Mathf.Sin(current) * radius, 0));
		}
		return current;
	}  
}
