using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Our generic Signal class to represent connections between objects.
/// </summary>	
public class Signal {
    private GameEngine _engine;
    private static int _id = 0;

    public Signal(GameEngine engine, ITransmitter from, IReceiver to) : this(engine, from, to, from.signalType, true) {
    }

    public Signal(GameEngine engine, ITransmitter from, IReceiver to, SignalType type, bool isBidirectional = true) {
        this.from = from;
        this.to = to;
        this.type = type;
        this.IsBidirectional = isBidirectional;
        this.creationTime = Time.realtimeSinceStartup;
        this._engine = engine;

        this.id = Signal._id;
        Signal._id++;
        if (Signal._id > 9999999) {
            Signal._id = 0;
        }
    }



    /// <summary>
    /// Triggered when a signal is removed
    /// </summary>	
    public event SignalEvent EventSignalRemoved;


    /// <summary>
    /// Id used to track them in session logging
    /// </summary>
    public int id {
        get; private set;
    }

    /// <summary>
    /// An int value representing the current information amount being transmitted through a skin, drives the visuals of the skin
    /// </summary>	
    public int informationAmount {
        get; private set;
    }

    /// <summary>
    /// The element the signal starts at
    /// </summary>	
    public ITransmitter from {
        get; private set;
    }

    /// <summary>
    /// The element the signal ends at
    /// </summary>	
    public IReceiver to {
        get; private set;
    }

    /// <summary>
    /// The type of the signal, taken from the transmitter by default
    /// </summary>	
    public SignalType type {
        get; private set;
    }

    public ElementGroup group {
        get {
            return from.transmitterGroup;
        }
    }

    /// <summary>
    /// True if a signal in the opposite direction counts as the same signal
    /// </summary>	
    public bool IsBidirectional {
        get; private set;
    }

    /// <summary>
    /// True if the signal has removed itself from the engine
    /// </summary>	
    public bool IsRemoved {
        get; private set;
    }

    /// <summary>
    /// The time the signal was created, used to sort connection whe information needs to be sent down a line that doesn't have enough space for it all
    /// </summary>	
    public float creationTime {
        get; private set;
    }

    /// <summary>
    /// Sets new endpoints for the signal and takes the type from the transmitter
    /// </summary>	
    public void Setup(ITransmitter from, IReceiver to) {
        this.from = from;
        this.to = to;
        this.type = from.signalType;
    }

    /// <summary>
    /// Adds the specified package to the signal, updating the object at the other end
    /// </summary>	
    public void AddPackets(InformationPacket[] toAdd, EngineUpdate iteration, bool autoUpdate = true) {
        int c = 0;
        int n = toAdd.Length;
        for (; c < n; c++) {
            toAdd[c].AddSignal(this);
        }
        this.informationAmount += n;
        this.to.AddPackets(toAdd, iteration);
        iteration.AddAction(this, toAdd, this.from.CaptureState(), this.to.CaptureState(), 0, this.SortPacketAngles(this.to as AbstractElement, toAdd, false), this.SortPacketAngles(this.from as AbstractElement, null, false));

        // Automatically update information transmissions if the receiver is also an information transmitter
        if ((this.to is ITransmitter) && autoUpdate) {
            ITransmitter t = this.to as ITransmitter;
            if (t.informationAvailable > 0) {
                this._engine.UpdateSignals(t, iteration.depth + 1, false);
            }
        }
    }

    /// <summary>
    /// Removes a package from the signal, updating the object at the other end
    /// </summary>	
    public bool RemovePacket(InformationPacket toRemove, EngineUpdate iteration, int depth) {
        List<InformationPacket> current = new List<InformationPacket>(this._engine.GetPacketsAtSignal(this));
        int removeIndex = toRemove.signals.LastIndexOf(this);

        if (current.Contains(toRemove)) {
            if (toRemove.parent == null || toRemove.signalCreationIndex != removeIndex) {
                toRemove.RemoveSignal(this);
                this.informationAmount--;
                this.to.RemovePacket(toRemove, iteration);
                InformationPacket[] packets = new InformationPacket[] { toRemove };
                iteration.AddAction(this, packets, this.from.CaptureState(), this.to.CaptureState(), depth, this.SortPacketAngles(this.from as AbstractElement, packets, true), this.SortPacketAngles(this.to as AbstractElement, packets, true));
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// Returns the packets on this signal, those with the longest history first
    /// </summary>	
    public List<InformationPacket> GetPacketsToRemove() {
        InformationPacket[] current = this._engine.GetPacketsAtSignal(this);
        List<InformationPacket> sorted = new List<InformationPacket>(current);
        sorted.Sort(InformationPacket.CompareByHistory);
        return sorted;
    }

    /// <summary>
    /// Determiens if a collision occurred with a specified point
    /// </summary>	
    public bool HitTestPoint(Vector3 wp, float signalWidth = GameDefs.kSignalHitWidth) {
        Vector3 ori = this.from.transform.position;
        Vector3 ending = this.to.transform.position;
        Vector3 c = Vector3.Lerp(ori, ending, 0.5f);
        float a = Mathf.Atan2(ending.y - ori.y, ending.x - ori.x) - Mathf.PI / 2; //in radians
        float l = Vector2.Distance(ori, ending) - 2.42f;
        float dx = wp.x - c.x;
        float dy = wp.y - c.y;
        float dist = Mathf.Sqrt(dx * dx + dy * dy);
        float l1 = Mathf.Atan2(dy, dx);
        float l2 = l1 - a;
        float x = Mathf.Cos(l2) * dist;
        float y = Mathf.Sin(l2) * dist;

        if ((x > -0.5 * signalWidth && x < 0.5 * signalWidth) && (y > -0.5 * l && y < 0.5 * l)) {
            return (true);
        }

        return (false);
    }

    /// <summary>
    /// Determiens if a collision occurred with a segement intersecting this connection signal
    /// </summary>	
    public bool HitTestLine(Vector3 start, Vector3 end) {
        Vector3 pi;
        return UtilsMath.LineIntersection(this.from.transform.position, this.to.transform.position, start, end, out pi);
    }

    /// <summary>
    /// Just for equals
    /// </summary>	
    public override int GetHashCode() {
        return this.from.GetHashCode() + this.to.GetHashCode() + 13;
    }

    /// <summary>
    /// Just for dictionary lookups and Contains
    /// </summary>		
    public override bool Equals(object o) {
        Signal s = o as Signal;
        if (s == null) {
            return false;
        }
        return (s.from == this.from && s.to == this.to) || (this.IsBidirectional && (s.from == this.to && s.to == this.from));
    }

    /// <summary>
    /// Removes the connection from the level
    /// </summary>		
    public void Remove() {
        this.IsRemoved = true;
        this.from.RemoveOutgoingSignal(this);
        this.to.RemoveIncomingSignal(this);

        if (EventSignalRemoved != null) {
            EventSignalRemoved(this);
        }
    }

    /// <summary>
    /// A sorting function for signals based on their creation time, which determines the order of prioizitation for signals when there's not enough bandwidth for all
    /// information to be sent.
    /// </summary>	
    public static int CompareByCreationTime(Signal s1, Signal s2) {
        return s1.creationTime < s2.creationTime ? -1 : s1.creationTime > s2.creationTime ? 1 : 0;
    }

    public Dictionary<InformationPacket, float> SortPacketAngles(AbstractElement e, InformationPacket[] moving, bool remove) {
        Dictionary<InformationPacket, float> angles = new Dictionary<InformationPacket, float>();

        InformationPacket[] current = e.GetPackets();
        List<InformationPacket> sorted = new List<InformationPacket>(current);
        sorted.Sort(InformationPacket.CompareByOrder);

        for (int i = 0, c = sorted.Count; i < c; i++) {
            angles.Add(sorted[i], -20 + -25 * i);
        }

        return angles;
    }

    public delegate void SignalEvent(Signal sender);
}
