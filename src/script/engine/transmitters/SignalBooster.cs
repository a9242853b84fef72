/*
 * Relays incoming packets onward by creating a packet from itself for each one, then doubles its
 * received count. It reports a signal from the first delivered packets until its last incoming
 * signal is removed.
 */
using System;
using UnityEngine;

[Serializable]
public class SignalBooster : AbstractTransmitterReceiver
{
    private bool _hasSignal;

    public override bool HasInformationTarget
    {
        get
        {
            return _hasSignal;
        }
    }
    public override bool IsComplete
    {
        get
        {
            return true;
        }
    }
    public override bool HasSignalsEnabled
    {
        get
        {
            return transmitterType == TransmitterType.Many || _outgoing.Count == 0;
        }
    }

   
    public override void Setup(GameEngine engine)
    {
        _hasSignal = false;
        // With an Int32.MaxValue target and IsComplete always true, the booster never holds back
        // completion through its own count.
        informationTarget = Int32.MaxValue;
        transmitterType = TransmitterType.Many;
        signalType = SignalType.Cable;
        base.Setup(engine);
    }
    public override void AddPackets(InformationPacket[] packets, EngineUpdate iteration)
    {
        for (int i = 0, icount = packets.Length; i < icount; i++)
        {
            engine.CreatePacket(this, packets[i], iteration, -20);
        }
        CalculateReceived();
        // The doubling has to follow CalculateReceived, which recomputes informationRecieved; for
        // example, a computed 3 becomes 6.
        informationRecieved = informationRecieved * 2;
        _hasSignal = true;
    }
    public override void RemoveIncomingSignal(Signal signal)
    {
        base.RemoveIncomingSignal(signal);
        _hasSignal = _incoming.Count > 0;
    }

}
