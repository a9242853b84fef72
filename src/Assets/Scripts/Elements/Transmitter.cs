/*
 * A game element that starts with a set number of packets registered with the engine. On each
 * engine update it hands them to outgoing signals whose receivers still fall short of their
 * target. UpdateSignals walks the outgoing list in order, so earlier signals are served first, and
 * GetPacketClosest picks, for each signal, the packets whose angle best matches that signal's
 * direction. Setup must run before the outgoing list is used.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Globalization;
using System.Xml;

/*
 * Transmitters hold a starting supply of information packets which are sent out along Signals to Receivers.
 * 
 * Each update the packets are handed to the outgoing Signals whose Receivers still need information.
 */
[System.Serializable]
public class Transmitter : AbstractElement, IElement, ITransmitter
{
	
	public delegate void TransmitterEvent(Transmitter sender);
	
	public event TransmitterEvent EventActivated;
	public event TransmitterEvent EventInformationUpdated;

	public float angleOffset = 0.0f;
	public int startAmount = 2;
	
	public ElementGroup groupTransmitter = ElementGroup.None;
	
	private List<Signal> _outgoing;
	
	public bool activated
	{
		get;
		private set;
	}

	public int informationAvailable
	{
		// Not stored: it is recounted from the engine's packets at this element on each read.
		get { return engine.GetPacketsAtElement(this).Length; }
	}
	
	public TransmitterType transmitterType
	{
		get;
		private set;
	}
	
	public SignalType signalType
	{
		get;
		private set;
	}

	public ElementGroup transmitterGroup
	{
		get;
		private set;
	}
	
	public override void Setup (GameEngine engine)
	{
		transmitterType = TransmitterType.Many;
		signalType = SignalType.Cable;
		transmitterGroup = groupTransmitter;
		
		_outgoing = new List<Signal>();

		for (int i = 0; i < startAmount; i++)
		{
			// The fourth argument steps by -20 per packet: -20, -40, -60 for a start amount of 3.
			engine.CreatePacket(this, null, null, -20 + i * -20);
		}
		
		base.Setup(engine);
	}
	
	public bool HasSignalsEnabled
	{
		get
		{
			// Setup always sets the type to Many, so after Setup this is true whatever the
			// outgoing count.
			return transmitterType == TransmitterType.Many || _outgoing.Count == 0;
		}
	}

	public Hashtable CaptureState()
	{
		Hashtable obj = new Hashtable();
		
		obj.Add("informationAvailable", informationAvailable);
		
		return obj;
	}
	
	public override Hashtable Serialize()
	{
		Hashtable obj = new Hashtable();

		obj.Add("amount", startAmount);
		obj.Add("elementGroup", groupTransmitter);
		obj.Add("angleOffset", angleOffset);
		
		return obj;
	}

	public override void Deserialize (XmlNode node, Dictionary<int, AbstractElement> elementLookup)
	{
		startAmount = int.Parse(node.Attributes["amount"].InnerText);
		groupTransmitter = (ElementGroup)Enum.Parse(typeof(ElementGroup), node.Attributes["elementGroup"].InnerText);
		// amount and elementGroup are required attributes. angleOffset is optional, defaults to 0,
		// and is parsed with the invariant culture so a decimal point reads the same in every
		// locale.
		angleOffset = node.Attributes["angleOffset"] != null ? float.Parse(node.Attributes["angleOffset"].InnerText, CultureInfo.InvariantCulture) : 0f;
	}
	
	public void SetActivated(bool activated)
	{
		// EventActivated fires only on an actual change, so repeated calls with the same value
		// stay silent.
		if (activated == this.activated) return;
		
		this.activated = activated;
		
		if (EventActivated != null)
		{
			EventActivated(this);
		}
	}

	public List<Signal> GetOutgoing()
	{
		return _outgoing;
	}
	
	public void AddOutgoingSignal(Signal signal)
	{
		if (!_outgoing.Contains(signal))
		{
			_outgoing.Add(signal);
		}
	}
	
	public void RemoveOutgoingSignal(Signal signal)
	{
		if (_outgoing.Contains(signal))
		{
			_outgoing.Remove(signal);
		}
	}
	
	public void UpdateSignals(EngineUpdate iteration)
	{
		InformationPacket[] packets = engine.GetPacketsAtElement(this);
		List<InformationPacket> packetsLeft = new List<InformationPacket>(packets);
		
		int packetsUsed = 0;
		
		for (int i = 0, j = _outgoing.Count; i < j; i++)
		{
			Signal signal = _outgoing[i];
			IReceiver receiver = signal.to;
			
			// skip receivers that already have the information they need
			if (receiver.HasInformationTarget) continue;
			
			// Takes only the shortfall and no more than remains: with 3 packets, a first receiver
			// short by 2 takes 2, and a second short by 2 takes the last 1.
			int toTake = receiver.informationTarget - receiver.informationRecieved;
			int amount = Mathf.Min(toTake, packets.Length - packetsUsed);
			
			if (toTake > 0 && amount > 0)
			{
				InformationPacket[] newPackets = new InformationPacket[amount];
				
				for (int k = 0; k < amount; k++)
				{
					// The pool shrinks after each pick, so each packet goes to one signal only;
					// amount never exceeds what is left, so the pool is never empty here.
					InformationPacket newPacket = GetPacketClosest(packetsLeft, signal);
					
					newPackets[k] = newPacket;
					packetsLeft.Remove(newPacket);
					
					packetsUsed ++;
				}
				
				signal.AddPackets(newPackets, iteration, true);
			}
		}
		
		// Raised once per update, even when no packets were handed out.
		if (EventInformationUpdated != null)
		{
			EventInformationUpdated(this);
		}
	}
	
	public static InformationPacket GetPacketClosest(List<InformationPacket> packets, Signal signal)
	{
		float minAngle = float.MaxValue;
		InformationPacket minPacket = null;
		
		Vector3 p = signal.from.transform.position;
		Vector3 q = signal.to.transform.position;
		// Direction from the signal's source to its receiver, in degrees; a receiver straight
		// above gives 90.
		float angle = Mathf.Atan2(q.y - p.y, q.x - p.x) * Mathf.Rad2Deg;
		
		for (int i = 0, j = packets.Count; i < j; i++)
		{			
			InformationPacket packet = packets[i];
			// DeltaAngle wraps around, so the gap is at most 180. With the signal at 90 and
			// packets at -20 and -40, the gaps are 110 and 130, so -20 wins. Ties keep the earlier
			// packet, and an empty list returns null.
			float a = Mathf.Abs(Mathf.DeltaAngle(packet.angle, angle));
			
			if (a < minAngle)
			{
				minPacket = packet;
				minAngle = a;
			}
		}
		
		return minPacket;
	}
	
	int IElement.packetIndex
	{
		get { return packetIndex; }
		set { packetIndex = value; }
	}
	
	Transform IElement.transform
	{
		get { return transform; }
	}
	
	Collider IElement.collider
	{
		get { return collider; }
	}
}
