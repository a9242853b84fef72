/*
 * A transmitter that broadcasts to receivers within minRadius. When packets arrive, it creates
 * signals to each connectable, in-range, non-radial receiver and copies packets so there are
 * enough to cover every receiver's need. UpdateSignals then gives each receiver not yet at its
 * target up to _lastSplit packets, closest first. It next recurses through engine.UpdateSignals
 * into receiving transmitters that hold available information. TestReceived plans the same sends
 * as a dry run, including signals not yet created.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Collections;
using UnityEngine;

[Serializable]
public class RadialTransmitter : AbstractTransmitterReceiver
{
    /// <summary>
    /// Packet count from the most recent AddPackets; it caps how many packets one signal gets in
    /// UpdateSignals.
    /// </summary>
    private int _lastSplit = 0;
    public float minRadius = 5f, meterAngle = 45;
    public float radius
    {
        // Zero until something has been received, otherwise minRadius; reported by CaptureState.
        get { return informationRecieved == 0 ? 0 : minRadius; }
    }
    public override bool HasSignalsEnabled
    {
        get { return false; }
    }
    public override bool HasInformationTarget
    {
        get { return false; }
    }
    public override bool IsComplete
    {
        get
        {
            return true;
        }
    }

    public override void Setup(GameEngine engine)
    {
        informationTarget = Int32.MaxValue;
        transmitterType = TransmitterType.Many;
        signalType = SignalType.Cell;
        base.Setup(engine);
    }
    public override System.Collections.Hashtable CaptureState()
    {
        Hashtable table = base.CaptureState();
        table.Add("radius", radius);
        return table;
    }
    public override System.Collections.Hashtable Serialize()
    {
        Hashtable outtable = base.Serialize();
        outtable.Add("minRadius", minRadius);
        outtable.Add("meterAngle", meterAngle);
        return outtable;
    }
    public override void Deserialize(XmlNode node, Dictionary<int, AbstractElement> elementLookup)
    {
        base.Deserialize(node, elementLookup);
        minRadius = float.Parse(node.Attributes["minRadius"].InnerText, CultureInfo.InvariantCulture);
        // minRadius is required; meterAngle is optional and falls back to 45.
        meterAngle = node.Attributes["meterAngle"] != null ? float.Parse(node.Attributes["meterAngle"].InnerText, CultureInfo.InvariantCulture) : 45f;
    }
    public bool IsInRange(IReceiver receiver)
    {
        Vector3 position = transform.position;
        // Vector2.Distance ignores z, so only xy distance counts, and the strict < leaves a
        // receiver exactly at minRadius out of range.
        return Vector2.Distance(receiver.transform.position, position) < minRadius;
    }

    public override void AddPackets(InformationPacket[] packets, EngineUpdate iteration)
    {
        CalculateReceived();
        List<Signal> added = new List<Signal>();
        List<IReceiver> receivers = new List<IReceiver>();
        int j = 0;
        for (int jcount = _outgoing.Count; j < jcount; j++)
        {
            // Receivers of existing signals are included so the packet copies below cover them as
            // well.
            receivers.Add(_outgoing[j].to);
        }
        int i = 0, count = 0;
        for (int icount = engine.receivers.Count; i < icount; i++)
        {
            IReceiver receiver = engine.receivers[i];
            // Other radial transmitters are skipped, so this element never signals one directly.
            if (receiver is RadialTransmitter || !engine.CanConnect(this, receiver) || !IsInRange(receiver))
            {
                continue;
            }
            Signal signal = engine.CreateSignal(new Signal(engine, this, receiver));
            // A receiver is added to the need only when the engine returned a signal to it.
            if (signal != null)
            {
                added.Add(signal);
                receivers.Add(receiver);
            }
            count++;
        }
        // Sums each receiver's need capped at the packet count, then makes the shortfall as
        // copies. Example: 2 packets and needs of 1, 3 and 2 give 1 + 2 + 2 = 5, so 3 copies are
        // made from packets 0, 1, 0. With no packets every cap is 0, so the loop never runs and
        // the modulo never divides by zero.
        int packetCount = packets.Length, totalNeeded = 0;
        _lastSplit = packetCount;
        for(int g = 0, gcount = receivers.Count; g< gcount; g++)
        {
            IReceiver receiver = receivers[g];
            int neededAmount = Mathf.Min(receiver.informationTarget - receiver.informationRecieved, packetCount);
            totalNeeded += neededAmount;
        }
        int copied = 0;
        for (int k = 0, kcount = totalNeeded - packetCount; k < kcount; k++)
        {
            engine.CreatePacket(this, packets[copied % packetCount], iteration, -20);
            copied++;
        }
    }
    public override void UpdateSignals(EngineUpdate iteration)
    {
        InformationPacket[] packets = engine.GetPacketsAtElement(this);
        List<InformationPacket> remainingPackets = new List<InformationPacket>(packets);
        List<ITransmitter> childTransmitters = new List<ITransmitter>();

        int i = 0;
        int icount = _outgoing.Count;
        if (icount > 0)
        {
            for (; i < icount; i++)
            {
                Signal signal = _outgoing[i];
                IReceiver receiver = signal.to;
                if (receiver.HasInformationTarget)
                {
                    continue;
                }
                int neededAmount = receiver.informationTarget - receiver.informationRecieved;
                // Example: with _lastSplit 2 and a receiver needing 3, the signal gets the 2
                // closest remaining packets.
                int canSendAmount = Mathf.Min(neededAmount, _lastSplit);
                if (neededAmount > 0 && canSendAmount > 0)
                {
                    InformationPacket[] sendPackets = new InformationPacket[canSendAmount];
                    for (int j = 0; j < canSendAmount; j++)
                    {
                        //find closest packet and give to signal
                        InformationPacket closestPacket = Transmitter.GetPacketClosest(remainingPackets, signal);
                        sendPackets[j] = closestPacket;
                        remainingPackets.Remove(closestPacket);
                    }
                    signal.AddPackets(sendPackets, iteration, false);
                    if (receiver is ITransmitter)
                    {
                        ITransmitter transmitter = receiver as ITransmitter;
                        // Only receiving transmitters that already hold available information are
                        // recursed into, and only after all of this element's signals have been
                        // filled.
                        if (transmitter.informationAvailable > 0)
                        {
                            childTransmitters.Add(transmitter);
                        }
                    }
                }
            }

            i = 0;
            icount = childTransmitters.Count;
            for (; i < icount; i++)
            {
                ITransmitter transmitter = childTransmitters[i];
                engine.UpdateSignals(transmitter, iteration.depth + 1, false);
            }
        }
        DispatchUpdated();
    }

    /// <summary>
    /// Planned sends cover existing signals plus a new, unregistered signal to each in-range
    /// receiver the engine does not already have a signal for. Each planned amount is charged to
    /// the received map before recursing into transmitter-receivers.
    /// </summary>
    public override void TestReceived(int sendAmount, List<Signal> signals, Dictionary<IReceiver, int> received)
    {
        List<Signal> outgoingSignals = new List<Signal>(_outgoing);
        int i = 0;
        for (int icount = engine.receivers.Count; i < icount; i++)
        {
            IReceiver receiver = engine.receivers[i];
            if (receiver is RadialTransmitter || !engine.CanConnect(this, receiver) || !IsInRange(receiver))
            {
                continue;
            }
            Signal signal = new Signal(engine, this, receiver);
            if (!engine.HasSignal(signal))
            {
                outgoingSignals.Add(signal);
            }
        }
        int totalSent = 0;
        for (int g = 0, gcount = outgoingSignals.Count; g < gcount; g++)
        {
            Signal signal = outgoingSignals[g];
            IReceiver receiver = signal.to;
            if (receiver.HasInformationTarget)
            {
                continue;
            }
            // received must hold an entry for every receiver reached, including those behind
            // not-yet-created signals.
            int neededAmount = receiver.informationTarget - received[receiver];
            int canSendAmount = Mathf.Min(neededAmount, sendAmount - totalSent);
            if (neededAmount > 0 && canSendAmount > 0)
            {
                signals.Add(signal);
                received[receiver] += canSendAmount;
                if (receiver is AbstractTransmitterReceiver)
                {
                    (receiver as AbstractTransmitterReceiver).TestReceived(canSendAmount, signals, received);
                }
            }
        }
    }
}
