/*
 * An element that both receives and transmits by cable. Setup creates startAmount packets at
 * itself, records that amount as already received, and takes its target from targetAmount. It is
 * complete once received reaches the target. CalculateReceived stamps a completion time on each
 * recompute where the total equals the target exactly.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections;
using UnityEngine;

[Serializable]
public class Transceiver : AbstractTransmitterReceiver
{
    public int startAmount;
    [Range(1, 5)]
    public int targetAmount = 1;
    /// <summary>
    /// Optional in XML and empty when absent; this class only stores and serializes it.
    /// </summary>
    public string lookupTag = string.Empty;
    public override void Setup(GameEngine engine)
    {
        informationTarget = targetAmount;
        transmitterType = TransmitterType.Many;
        signalType = SignalType.Cable;
        for (int i = 0; i < startAmount; i++)
        {
            // The last argument steps by -20 per packet: -20 for the first, -40 for the second,
            // and so on.
            engine.CreatePacket(this, null, null, -20 + i * -20);
        }
        _startingReceivedAmount = startAmount;
        base.Setup(engine);
    }
    public override System.Collections.Hashtable Serialize()
    {
        Hashtable outtable = base.Serialize();
        outtable.Add("amount", startAmount);
        outtable.Add("target", targetAmount);
        outtable.Add("lookupTag", lookupTag);
        return outtable;
    }
    public override void Deserialize(XmlNode node, Dictionary<int, AbstractElement> elementLookup)
    {
        base.Deserialize(node, elementLookup);
        lookupTag = node.Attributes["lookupTag"] != null ? node.Attributes["lookupTag"].InnerText : string.Empty;
        // amount and target are required attributes; lookupTag is read first because it may be
        // absent.
        startAmount = int.Parse(node.Attributes["amount"].InnerText);
        targetAmount = int.Parse(node.Attributes["target"].InnerText);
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
            // With the Many type assigned in Setup this is true; otherwise signals stay enabled
            // only while there are no outgoing signals.
            return transmitterType == TransmitterType.Many || _outgoing.Count == 0;
        }
    }
    protected override void CalculateReceived()
    {
        // The base recompute runs first so the comparison uses the fresh total.
        base.CalculateReceived();
        if (informationRecieved == informationTarget)
        {
            completionTime = UnityEngine.Time.time;
        }
    }
}
