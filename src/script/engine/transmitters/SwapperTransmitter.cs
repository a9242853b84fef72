/*
 * Builds a transmitter that takes its output group from its first incoming signal: it keeps that
 * signal's group as the received group and transmits the other of its two swap groups. Setup seeds
 * startAmount packets and records them as already received. Adding the first incoming signal or
 * removing the last one toggles IsGroupSet and raises EventSwapped after the base call, and
 * CanReceive narrows to the locked group while it is set. Completion comes once the received
 * information meets targetAmount.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections;
using UnityEngine;

[Serializable]
public class SwapperTransmitter : AbstractTransmitterReceiver
{
    public int startAmount;
    public delegate void SwapperEvent(SwapperTransmitter sender);
    public event SwapperEvent EventSwapped;
    public ElementGroup swapGroup1;
    public ElementGroup swapGroup2 = ElementGroup.Wave;
    [Range(1, 5)]
    public int targetAmount = 1;
    public bool IsGroupSet
    {
        get;
        private set;
    }

    public override void Setup(GameEngine engine)
    {
        informationTarget = targetAmount;
        transmitterType = TransmitterType.Many;
        signalType = SignalType.Cable;
        IsGroupSet = false;
        for (int i = 0; i < startAmount; i++)
        {
            // Each seeded packet gets an offset 20 lower than the one before: i of 0 gives -20,
            // and i of 1 gives -40.
            engine.CreatePacket(this, null, null, -20 + i * -20);
        }
        _startingReceivedAmount = startAmount;
        base.Setup(engine);
    }

    public override System.Collections.Hashtable CaptureState()
    {
        Hashtable outtable = base.CaptureState();
        outtable.Add("groupSet", IsGroupSet);
        return outtable;
    }
    public override void AddIncomingSignal(Signal signal)
    {
        bool setGroup = false;
        // Only the first incoming signal locks the groups. A signal in swapGroup1 sets
        // receiverGroup to that group and transmitterGroup to swapGroup2, and a signal in any
        // other group maps transmitterGroup to swapGroup1.
        if (_incoming.Count == 0)
        {
            IsGroupSet = true;
            receiverGroup = signal.group;
            transmitterGroup = signal.group == swapGroup1 ? swapGroup2 : swapGroup1;
            setGroup = true;
        }
        base.AddIncomingSignal(signal);
        if (setGroup && EventSwapped != null)
        {
            EventSwapped(this);
        }
    }
    public override void RemoveIncomingSignal(Signal signal)
    {
        bool setGroup = false;
        // The count is checked before the base removal, so a count of 1 means the last signal is
        // leaving and the lock is released.
        if (_incoming.Count == 1)
        {
            IsGroupSet = false;
            setGroup = true;
        }
        base.RemoveIncomingSignal(signal);
        if (setGroup && EventSwapped != null)
        {
            EventSwapped(this);
        }
    }
    public override bool CanReceive(ElementGroup group)
    {
        // While unlocked, either swap group is accepted; once locked, only the group of the signal
        // that set the lock is accepted.
        return IsGroupSet ? group == receiverGroup : group == swapGroup1 || group == swapGroup2;
    }

    public override System.Collections.Hashtable Serialize()
    {
        Hashtable outtable = base.Serialize();
        outtable.Add("amount", startAmount);
        outtable.Add("target", targetAmount);
        outtable.Add("swapGroup1", swapGroup1);
        outtable.Add("swapGroup2", swapGroup2);
        return outtable;
    }
    public override void Deserialize(XmlNode node, Dictionary<int, AbstractElement> elementLookup)
    {
        base.Deserialize(node, elementLookup);
        startAmount = int.Parse(node.Attributes["amount"].InnerText);
        targetAmount = int.Parse(node.Attributes["target"].InnerText);
        swapGroup1 = (ElementGroup)System.Enum.Parse(typeof(ElementGroup), node.Attributes["swapGroup1"].InnerText);
        swapGroup2 = (ElementGroup)System.Enum.Parse(typeof(ElementGroup), node.Attributes["swapGroup2"].InnerText);
    }

    public override bool HasInformationTarget
    {
        get { return informationRecieved >= informationTarget; }
    }
    public override bool IsComplete
    {
        get
        {
            return HasInformationTarget;
        }
    }
    public override bool HasSignalsEnabled
    {
        get
        {
            return transmitterType == TransmitterType.Many || _outgoing.Count == 0;
        }
    }
    protected override void CalculateReceived()
    {
        base.CalculateReceived();
        // Testing equality rather than >= stamps completionTime only on the recompute where the
        // count lands exactly on the target.
        if (informationRecieved == informationTarget)
        {
            completionTime = Time.time;
        }
    }
}
