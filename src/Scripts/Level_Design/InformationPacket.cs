/*
 * Tracks one unit of information as it walks along signals. Each packet keeps the ordered list of
 * signals it has crossed, the element it sits at and the one it came from. A child packet copies
 * its parent's path and position, so it branches from where the parent stands. AddSignal and
 * RemoveSignal step the packet forward or back along a signal and stamp it with an arrival order
 * taken from the element it lands on. Static comparers sort packets by that order or by path
 * length, and Swap exchanges two packets' state in place.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents a fragment of information being transmitted through a skin
/// </summary>	
public class InformationPacket {
    public InformationPacket(AbstractElement start, InformationPacket parent = null) {
        this.start = start;
        this.parent = parent;
        // A child gets its own copy of the parent's path, so later steps by either packet leave
        // the other's list unchanged.
        this.signals = (parent != null) ? new List<Signal>(parent.signals) : new List<Signal>();
        this.children = new List<InformationPacket>();
        this.last = (parent != null) ? parent.last : null;
        this.current = (parent != null) ? parent.current : start;
        // Index of the last inherited signal, -1 for a root packet; Signal.RemovePacket refuses to
        // pull a child back across the signal at this index.
        this.signalCreationIndex = signals.Count - 1;
    }

    public int order {
        get; set;
    }

    public float angle {
        get; set;
    }

    public float angleRadians {
        get {
            return angle * Mathf.Deg2Rad;
        }
    }

    public AbstractElement start {
        get; private set;
    }

    public int signalCreationIndex {
        get; private set;
    }

    public AbstractElement current {
        get; private set;
    }

    public AbstractElement last {
        get; private set;
    }

    public InformationPacket parent {
        get; private set;
    }

    public List<Signal> signals {
        get; private set;
    }

    public List<InformationPacket> children {
        get; private set;
    }

    public bool IsDead {
        get; private set;
    }

    /// <summary>
    /// Detaches from the parent only; this packet's own children stay in its list.
    /// </summary>
    public void Destroy() {
        if (this.parent != null) {
            this.parent.RemoveChild(this);
        }
        this.IsDead = true;
    }

    public void AddSignal(Signal signal) {
        this.signals.Add(signal);
        this.last = this.current;
        this.current = signal.to as AbstractElement;
        // The element's running counter becomes the arrival order and is then bumped, so packets
        // reaching one element get 0, 1, 2 in turn after its Setup.
        this.order = current.packetIndex;
        current.packetIndex++;
    }

    public void RemoveSignal(Signal signal) {
        if (this.signals.Contains(signal)) {
            // Undoes the latest crossing of this signal, moving current back to the signal's
            // source.
            int index = this.signals.LastIndexOf(signal);
            this.signals.RemoveAt(index);
            this.last = this.current;
            this.current = signal.from as AbstractElement;
            this.order = current.packetIndex;
            current.packetIndex++;
        }
    }

    public void AddChild(InformationPacket packet) {
        if (!this.children.Contains(packet)) {
            this.children.Add(packet);
        }
    }

    public void RemoveChild(InformationPacket packet) {
        if (this.children.Contains(packet)) {
            this.children.Remove(packet);
        }
    }

    public static int CompareByOrder(InformationPacket p1, InformationPacket p2) {
        return p1.order < p2.order ? -1 : p2.order < p1.order ? 1 : 0;
    }

    /// <summary>
    /// Longer paths sort first: a packet with 3 signals comes before one with 1.
    /// </summary>
    public static int CompareByHistory(InformationPacket p1, InformationPacket p2) {
        int l1 = p1.signals.Count;
        int l2 = p2.signals.Count;
        return l1 > l2 ? -1 : l2 > l1 ? 1 : 0;
    }

    /// <summary>
    /// Every field but order and angle is exchanged; those two stay with the object.
    /// </summary>
    public static void Swap(InformationPacket p1, InformationPacket p2) {
        AbstractElement start = p1.start;
        AbstractElement last = p1.last;
        AbstractElement current = p1.current;
        InformationPacket parent = p1.parent;
        List<InformationPacket> children = p1.children;
        List<Signal> signals = p1.signals;
        bool dead = p1.IsDead;
        int index = p1.signalCreationIndex;

        p1.start = p2.start;
        p1.last = p2.last;
        p1.current = p2.current;
        p1.parent = p2.parent;
        p1.children = p2.children;
        p1.signals = p2.signals;
        p1.IsDead = p2.IsDead;
        p1.signalCreationIndex = p2.signalCreationIndex;

        p2.start = start;
        p2.last = last;
        p2.current = current;
        p2.parent = parent;
        p2.children = children;
        p2.signals = signals;
        p2.IsDead = dead;
        p2.signalCreationIndex = index;
    }
}
