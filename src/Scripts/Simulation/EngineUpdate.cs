/*
 * Records the actions produced by one simulation step, in the order they happen, so the result can
 * be returned and tracked after the signal flow settles. Each EngineUpdate carries its own index
 * and nesting depth and stamps them onto every action it creates, along with the action's position
 * in the list. Signal transfers record the packets moved, state snapshots of both ends and packet
 * angles. Packet creation or removal and signal removal are recorded with less detail. The remove
 * flag given to the constructor is copied onto every signal action.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// We keep track of the changes in a simulation happening, and then we return it when the signal flow has stabilized for tracking changes
/// </summary>
public class EngineUpdate {

    /// <summary>
    /// Every SignalUpdateAction made here gets this flag, marking all of them as removals or all as
    /// additions.
    /// </summary>
    private bool _remove;

    public EngineUpdate(int depth, int index, bool remove) {
        this.index = index; // Just to track engine updates
        this.depth = depth;

        this.actions = new List<AbstractUpdateAction>();
        this._remove = remove;
    }

    public int index {
        get; private set;
    }

    public List<AbstractUpdateAction> actions {
        get; private set;
    }

    public int depth {
        get; private set;
    }

    /// <summary>
    /// The caller supplies the secondary depth d; Signal.AddPackets passes 0 and
    /// Signal.RemovePacket passes its own depth argument.
    /// </summary>
    public void AddAction(Signal signal, InformationPacket[] packets, Hashtable fromProps, Hashtable toProps, int d, Dictionary<InformationPacket, float> angles, Dictionary<InformationPacket, float> fromAngles = null) {
        actions.Add(new SignalUpdateAction(signal, packets, fromProps, toProps, angles, fromAngles, depth, d, actions.Count, this._remove, this.index));
    }

    public void AddAction(InformationPacket packet, bool remove) {
        // Packet actions take the depth2 of the action just before them, or 0 when the list is
        // empty.
        int d = actions.Count > 0 ? actions[actions.Count - 1].depth2 : 0;
        actions.Add(new PacketUpdateAction(remove, packet, depth, d, actions.Count, this.index));
    }

    public void AddAction(Signal signal) {
        // Same depth2 rule as for packet actions.
        int d = actions.Count > 0 ? actions[actions.Count - 1].depth2 : 0;
        actions.Add(new SignalRemoveAction(signal, depth, d, actions.Count, this.index));
    }
}

/// <summary>
/// Common position data. depth is the owning update's depth, depth2 a secondary depth, index the
/// slot in that update's action list, and masterIndex the owning update's index.
/// </summary>
public abstract class AbstractUpdateAction {
    public AbstractUpdateAction(int depth, int depth2, int index, int masterIndex) {
        this.depth = depth;
        this.depth2 = depth2;
        this.index = index;
        this.masterIndex = masterIndex;
    }

    public int depth {
        get; private set;
    }

    public int depth2 {
        get; private set;
    }

    public int index {
        get; private set;
    }

    public int masterIndex {
        get; private set;
    }
}

public class SignalUpdateAction : AbstractUpdateAction {
    public SignalUpdateAction(Signal signal, InformationPacket[] packets, Hashtable fromProps, Hashtable toProps, Dictionary<InformationPacket, float> angles, Dictionary<InformationPacket, float> fromAngles,
                              int depth, int depth2, int index, bool remove, int masterIndex) : base(depth, depth2, index, masterIndex) {
        this.signal = signal;
        this.packets = packets;
        this.remove = remove;
        // The amount is read once here, so later changes on the signal leave the recorded value
        // unchanged.
        this.signalAmount = signal.informationAmount;
        this.fromProps = fromProps;
        this.toProps = toProps;
        this.angles = angles;
        this.fromAngles = fromAngles;
    }

    public Signal signal {
        get; private set;
    }

    public InformationPacket[] packets {
        get; private set;
    }

    public Dictionary<InformationPacket, float> angles {
        get; private set;
    }

    public Dictionary<InformationPacket, float> fromAngles {
        get; private set;
    }

    public bool remove {
        get; private set;
    }

    public int signalAmount {
        get; private set;
    }

    public Hashtable fromProps {
        get; private set;
    }

    public Hashtable toProps {
        get; private set;
    }

    public override string ToString() {
        // Debug text of the form SIGNAL[depth:depth2:index], followed by the signal type, the
        // receiver's target and the "informationReceived" entry of toProps.
        return "SIGNAL[" + depth + ":" + depth2 + ":" + index + "] " + signal.type + " " + signal.to.informationTarget + " " + toProps["informationReceived"];
    }
}

public class PacketUpdateAction : AbstractUpdateAction {
    public PacketUpdateAction(bool remove, InformationPacket packet, int depth, int depth2, int index, int masterIndex) : base(depth, depth2, index, masterIndex) {
        this.remove = remove;
        this.packet = packet;
    }

    public bool remove {
        get; private set;
    }

    public InformationPacket packet {
        get; private set;
    }

    /// <summary>
    /// Unlike the signal text, this omits index and masterIndex.
    /// </summary>
    public override string ToString() {
        if (remove) {
            return "REMOVE PACKET[" + depth + ":" + depth2 + "] ";
        }
        return "CREATE PACKET[" + depth + ":" + depth2 + "] ";
    }
}

public class SignalRemoveAction : AbstractUpdateAction {
    public SignalRemoveAction(Signal signal, int depth, int depth2, int index, int masterIndex) : base(depth, depth2, index, masterIndex) {
        this.signal = signal;
    }

    public Signal signal {
        get; private set;
    }

    public override string ToString() {
        return "REMOVE[" + depth + ":" + depth2 + "]";
    }
}
