/*
 * Collects information at an end point. Setup copies the editor values into the runtime target and
 * group. Whenever packets arrive or leave, the received count is recomputed as the sum of the
 * incoming signals' amounts. The receiver is complete once that sum reaches the target. A
 * completion time is stamped when the sum equals the target exactly, and EventInformationChanged
 * fires only when the sum actually changes.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using UnityEngine;

[Serializable]
public class Receiver : AbstractElement, IElement, IReceiver
{
    public int informationTarget { get; private set; }
    public int informationRecieved { get; private set; }
    public float completionTime { get; private set; }
    public ElementGroup receiverGroup {get;private set;}
    /// <summary>
    /// Serialized group value; Setup copies it into receiverGroup, which CanReceive compares
    /// against.
    /// </summary>
    public ElementGroup groupReceiver;

    public event ReceiverEvent EventInformationChanged;

    /// <summary>
    /// Serialized target, limited to 1–5 in the inspector; Setup copies it into informationTarget.
    /// </summary>
    [Range(1, 5)]
    public int targetAmount = 1;

    private List<Signal> _incoming;

    public bool HasInformationTarget
    {
        // Uses >= so that receiving more than the target still counts as reaching it.
        get { return informationRecieved >= informationTarget; }
    }
    public bool IsComplete
    {
        get
        {
            return HasInformationTarget;
        }
    }

    public override void Setup(GameEngine engine)
    {
        // Resets all runtime state, with -1 meaning no completion time yet, so each Setup starts
        // from zero received.
        informationTarget = targetAmount;
        informationRecieved = 0;
        receiverGroup = groupReceiver;
        completionTime = -1;
        _incoming = new List<Signal>();
        base.Setup(engine);
    }
    public System.Collections.Hashtable CaptureState()
    {
        Hashtable outtable = new System.Collections.Hashtable();
        outtable.Add("informationReceived", informationRecieved);
        return outtable;
    }
    public override System.Collections.Hashtable Serialize()
    {
        Hashtable outtable = new Hashtable();
        outtable.Add("target", targetAmount);
        outtable.Add("elementGroup", groupReceiver);
        return outtable;
    }
    public override void Deserialize(XmlNode node, Dictionary<int, AbstractElement> elementLookup)
    {
        // Both attributes must be present, since a missing one makes the indexer return null and
        // the InnerText access throw; malformed text throws from Parse.
        targetAmount = int.Parse(node.Attributes["target"].InnerText);
        groupReceiver = (ElementGroup)System.Enum.Parse(typeof(ElementGroup), node.Attributes["elementGroup"].InnerText);
    }

    public void AddIncomingSignal(Signal signal)
    {
        // The Contains check stores each signal only once, so its amount is never summed twice in
        // CalculateReceived.
        if (!_incoming.Contains(signal))
        {
            _incoming.Add(signal);
        }
    }
    public void RemoveIncomingSignal(Signal signal)
    {
        if (_incoming.Contains(signal))
        {
            _incoming.Remove(signal);
        }
    }
    /// <summary>
    /// The packets are not used; the total is rebuilt from the incoming signals' amounts.
    /// </summary>
    public void AddPackets(InformationPacket[] packets, EngineUpdate iteration)
    {
        CalculateReceived();
    }
    public void RemovePacket(InformationPacket removed, EngineUpdate iteration)
    {
        CalculateReceived();
    }
    public bool CanReceive(ElementGroup group)
    {
        return group == receiverGroup;
    }
    private void CalculateReceived()
    {
        int lastReceived = informationRecieved;
        informationRecieved = 0;
        for (int i = 0, icount = _incoming.Count; i < icount; i++)
        {
            Signal signal = _incoming[i];
            informationRecieved += signal.informationAmount;
        }
        // Equality rather than >=, so the time is stamped on each recompute where the sum lands
        // exactly on the target, including a later recompute that leaves it there.
        if (informationRecieved == informationTarget)
        {
            completionTime = Time.time;
        }
        if (lastReceived != informationRecieved && EventInformationChanged != null)
        {
            EventInformationChanged(this);
        }
    }
    /// <summary>
    /// Ascending by completionTime; receivers that never completed keep -1 and sort before
    /// completed ones.
    /// </summary>
    public static int CompareByCompletion(IReceiver r1, IReceiver r2)
    {
        return (r1.completionTime < r2.completionTime) ? -1 : (r1.completionTime > r2.completionTime) ? 1 : 0;
    }
    /// <summary>
    /// Explicit IElement members that forward to the inherited packetIndex, transform and collider.
    /// </summary>
    int IElement.packetIndex
    {
        get
        {
            return packetIndex;
        }
        set
        {
            packetIndex = value;
        }
    }
    Transform IElement.transform
    {
        get
        {
            return base.transform;
        }
    }
    Collider IElement.collider
    {
        get
        {
            return base.collider;
        }
    }
}
