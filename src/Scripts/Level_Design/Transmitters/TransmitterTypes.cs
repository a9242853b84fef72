using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Base for elements that both receive and transmit. Setup gives both roles the same group.
/// </summary>
public abstract class AbstractTransmitterReceiver : AbstractElement, IElement, IReceiver, ITransmitter {
    public ElementGroup group;

    protected int _startingReceivedAmount;
    protected int _lastReceivedAmount;
    protected List<Signal> _incoming;
    protected List<Signal> _outgoing;

    public event TransmitterEvent EventActivated;
    public event TransmitterEvent EventInformationUpdated;
    public event ReceiverEvent EventInformationChanged;

    /// <summary>
    /// the value that the element is currently recieving inforamtion over
    /// </summary>
    public int informationTarget {
        get; protected set;
    }

    public int informationRecieved {
        get; protected set;
    }

    public virtual int informationAvailable {
        get {
            // The available amount is not stored. It is the count of packets the engine currently
            // holds at this element.
            return engine.GetPacketsAtElement(this).Length;
        }
        protected set {

        }
    }

    /// <summary>
    /// True if the element is currently transmitting, false if it isn't yet fully actived
    /// </summary>
    public bool activated {
        get; private set;
    }

    /// <summary>
    /// Functionality currently in progress, used to keep track of how long it takes to for this type to complete is functionality
    /// </summary>
    public float completionTime {
        get; protected set;
    }

    public TransmitterType transmitterType {
        get; protected set;
    }

    public SignalType signalType {
        get; protected set;
    }

    public ElementGroup receiverGroup {
        get; protected set;
    }

    public ElementGroup transmitterGroup {
        get; protected set;
    }

    public abstract bool HasSignalsEnabled {
        get;
    }

    public abstract bool HasInformationTarget {
        get;
    }

    public abstract bool IsComplete {
        get;
    }

    public override void Setup(GameEngine engine) {
        this.informationRecieved = 0;
        // -1 means no completion time has been recorded yet.
        this.completionTime = -1;
        this.receiverGroup = this.group;
        this.transmitterGroup = this.group;
        this._lastReceivedAmount = 0;
        this._incoming = new List<Signal>();
        this._outgoing = new List<Signal>();
        // The lists must exist before CalculateReceived, which walks _incoming.
        this.CalculateReceived();
        base.Setup(engine);
    }

    public List<Signal> GetOutgoing() {
        return _outgoing;
    }

    /// <summary>
    /// Used to get the state of the element for tracking changes in the simulation
    /// </summary>	
    public virtual Hashtable CaptureState() {
        Hashtable hash = new Hashtable();
        hash.Add("informationReceived", this.informationRecieved);
        hash.Add("informationAvailable", this.informationAvailable);
        return hash;
    }

    public override Hashtable Serialize() {
        Hashtable props = new Hashtable();
        props.Add("elementGroup", this.group);
        return props;
    }
    public override void Deserialize(XmlNode node, Dictionary<int, AbstractElement> elementLookup) {
        this.group = (ElementGroup)Enum.Parse(typeof(ElementGroup), node.Attributes["elementGroup"].InnerText);
    }

    public void AddOutgoingSignal(Signal signal) {
        // The Contains checks keep each signal at most once in each list.
        if (!this._outgoing.Contains(signal)) {
            this._outgoing.Add(signal);
        }
    }

    public void RemoveOutgoingSignal(Signal signal) {
        if (this._outgoing.Contains(signal)) {
            this._outgoing.Remove(signal);
        }
    }

    public virtual void AddIncomingSignal(Signal signal) {
        if (!_incoming.Contains(signal)) {
            this._incoming.Add(signal);
        }
    }

    public virtual void RemoveIncomingSignal(Signal signal) {
        if (_incoming.Contains(signal)) {
            this._incoming.Remove(signal);
        }
    }


    /// <summary>
    /// Provides hook for processing packets being traded over signals, also recalculates received inforamtion after they've arrived
    /// </summary>	
    public virtual void AddPackets(InformationPacket[] packets, EngineUpdate iteration) {
        this.CalculateReceived();
    }

    /// <summary>
    /// Provides hook for processing packets being removed, also recalculates received inforamtion after they've been removed
    /// </summary>	
    public virtual void RemovePacket(InformationPacket removed, EngineUpdate iteration) {
        this.CalculateReceived();
    }

    public virtual bool CanReceive(ElementGroup group) {
        return group == receiverGroup;
    }
    protected virtual void CalculateReceived() {
        int last = this.informationRecieved;
        // The total is the starting amount plus every incoming signal's informationAmount. For
        // example, 2 + 3 + 1 gives 6. The change event fires only when the total differs from the
        // previous value.
        this.informationRecieved = this._startingReceivedAmount;
        for (int i = 0, c = this._incoming.Count; i < c; i++) {
            Signal s = this._incoming[i];
            this.informationRecieved = this.informationRecieved + s.informationAmount;
        }

        if (last != this.informationRecieved) {
            this.DispatchChanged();
        }

    }

    /// <summary>
    /// Used by Transmitter to determine what signals it should send information over.  Calls this on next downstream element too
    /// </summary>	
    public virtual void TestReceived(int sendAmount, List<Signal> signals, Dictionary<IReceiver, int> received) {

        // The transmitter starts this chain, but has to cap out at receiving only as much information as what's coming into 
        // it's just the way greedy algo handle independent chains

        int c = this._outgoing.Count;
        // n counts how much of sendAmount is already handed out. Receivers are served in _outgoing
        // order, each up to its remaining gap. For example, sendAmount 5 with gaps 3 and 4 gives
        // 3, then 2.
        int n = 0;
        for (int i = 0; i < c; i++) {
            // Connect in order, if it's already at cap go to the next one
            Signal s = this._outgoing[i];
            IReceiver to = s.to;

            if (to.HasInformationTarget) {
                continue;
            }

            // received must already hold an entry for every reachable receiver, or the indexer
            // throws KeyNotFoundException.
            int diff = to.informationTarget - received[to];
            int over = Mathf.Min(diff, sendAmount - n);

            if (diff > 0 && over > 0) {
                signals.Add(s);
                // The same dictionary is shared down the recursion, so amounts accumulate across
                // the whole chain.
                received[to] += over;
                n += over;

                // A downstream element can pass on only what it was just given.
                if (to is AbstractTransmitterReceiver) {
                    (to as AbstractTransmitterReceiver).TestReceived(over, signals, received);
                }
            }
        }
    }

    /// <summary>
    /// For Transmitter to call after transmission rates have been determined across all connections
    /// </summary>	
    public virtual void UpdateSignals(EngineUpdate iteration) {
        InformationPacket[] all = this.engine.GetPacketsAtElement(this);
        // Packets are removed from this copy once assigned, so no packet goes to two signals. all
        // keeps the original count.
        List<InformationPacket> left = new List<InformationPacket>(all);

        int c = this._outgoing.Count;
        int n = 0;
        for (int i = 0; i < c; i++) {
            // Connect in order, if it's already at cap go to the next one
            Signal s = this._outgoing[i];
            IReceiver to = s.to;

            if (to.HasInformationTarget) {
                continue;
            }

            // Unlike TestReceived, this reads the receiver's live informationRecieved.
            int diff = to.informationTarget - to.informationRecieved;
            int over = Mathf.Min(diff, all.Length - n);

            if (diff > 0 && over > 0) {
                InformationPacket[] toAdd = new InformationPacket[over];
                for (int j = 0; j < over; j++) {
                    InformationPacket ip = Transmitter.GetPacketClosest(left, s);
                    toAdd[j] = ip;
                    left.Remove(ip);
                    n++;
                }
                s.AddPackets(toAdd, iteration);
            }
        }

        this.DispatchUpdated();
    }



    /// <summary>
    /// Seperated out to allow for delay time if a load target hasn't been reached yet
    /// </summary>
    public void SetActivated(bool activated) {
        // EventActivated fires only when the value actually changes.
        if (activated == this.activated) {
            return;
        }

        this.activated = activated;

        if (this.EventActivated != null) {
            this.EventActivated(this);
        }
    }

    protected void DispatchChanged() {
        if (this.EventInformationChanged != null) {
            this.EventInformationChanged(this);
        }
    }

    protected void DispatchUpdated() {
        if (this.EventInformationUpdated != null) {
            this.EventInformationUpdated(this);
        }
    }

    #region Element Boilerplate
    /// <summary>
    /// The explicit IElement members forward to the inherited base members.
    /// </summary>
    int IElement.packetIndex {
        get {
            return base.packetIndex;
        }
        set {
            base.packetIndex = value;
        }
    }

    Transform IElement.transform {
        get {
            return base.transform;
        }
    }

    Collider IElement.collider {
        get {
            return base.collider;
        }
    }
    #endregion
}
