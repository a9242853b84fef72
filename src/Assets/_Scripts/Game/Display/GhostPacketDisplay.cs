/*
 * Shows a flickering placeholder for an information packet, pinned to the halo around a target
 * element. Setup must run before the first Update, because Update reads packet and target every
 * frame to place the object at kHaloRadiusInfo along the packet's angle; MoveTo swaps the target
 * and repositions at once.
 */
using UnityEngine;
using Holoville.HOTween;

public class GhostPacketDisplay : MonoBehaviour 
{
	private InformationPacketModel _model;

	public InformationPacket packet { get; private set; }
	public AbstractElement target { get; private set; }

	public void Setup(AbstractElement target, InformationPacket packet, GameDisplay display)
	{
		this.target = target;
		this.packet = packet;

		_model = transform.FindChild("Information").GetComponent<InformationPacketModel>();
		_model.Setup(display, GameDefs.GetColorForGroup((target as ITransmitter).transmitterGroup));

		// Scale is zeroed first so the grow tween always starts from nothing.
		_model.transform.localScale = Vector3.zero;
		HOTween.To(_model.transform, 0.3f, new TweenParms().Prop("localScale", Vector3.one * 0.3f).Ease(EaseType.EaseOutQuad));

		_model.ToggleFlicker(true);
	}

	public void MoveTo(AbstractElement target)
	{
		this.target = target;

		Update();
	}

	public void Remove(bool isLocal = false)
	{
		if(isLocal)
		{
			Destroy(gameObject);
		}
		else
		{
			// Kills the grow tween so it cannot fight the shrink; the object is destroyed when the
			// 0.3-second shrink ends.
			HOTween.Kill(_model.transform);
			HOTween.To(_model.transform, 0.3f, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseInQuad));
			Destroy(gameObject, 0.3f);
		}
	}

	protected void Update()
	{
		transform.position = target.transform.position + new Vector3(Mathf.Cos(packet.angleRadians) * GameDefs.kHaloRadiusInfo, Mathf.Sin(packet.angleRadians) * GameDefs.kHaloRadiusInfo, 0);
	}

	public override int GetHashCode()
	{
		return packet.GetHashCode() + 99;
	}

	public override bool Equals(object o)
	{
		// Equality and GetHashCode both depend only on the packet reference, so two ghosts for one
		// packet match.
		return o is GhostPacketDisplay && (o as GhostPacketDisplay).packet == packet;
	}
}
