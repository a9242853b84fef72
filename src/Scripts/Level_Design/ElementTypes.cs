using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// The signal groups: an element only connects to elements of its group. Stored by name in the level files.
public enum ElementGroup
{
	Cable,
	Exchange,
	Fibre,
	Wave,
	None
}

/// Cable signals are dragged by the player; Cell signals are the wireless links a RadialTransmitter makes.
public enum SignalType
{
	Cable,
	Cell
}

/// Many: the element can always send another signal; Single: only while it has no outgoing signal.
public enum TransmitterType
{
	Many,
	Single
}

public enum RecordedActionType
{
	CREATE = 0,
	REMOVE = 1
}

public enum SessionState
{
	Restarted,
	Completed
}

public delegate void TransmitterEvent(ITransmitter sender);
public delegate void ReceiverEvent(IReceiver sender);
public delegate void GameDisplayEvent(GameDisplay sender);
public delegate T LoadDelegate<T>(string resource);

/// Anything placed in a level that the engine and the displays address.
public interface IElement
{
	int packetIndex { get; set; }
	Transform transform { get; }
	Collider collider { get; }
}

/// An element that signals can be dragged from.
public interface ITransmitter : IElement
{
	int informationAvailable { get; }
	ElementGroup transmitterGroup { get; }
	SignalType signalType { get; }
	bool HasSignalsEnabled { get; }
	Hashtable CaptureState();
	List<Signal> GetOutgoing();
	InformationPacket[] GetPackets();
	void AddOutgoingSignal(Signal signal);
	void RemoveOutgoingSignal(Signal signal);
	void UpdateSignals(EngineUpdate iteration);
	void SetActivated(bool activated);
}

/// An element that signals can be dragged to.
public interface IReceiver : IElement
{
	int informationTarget { get; }
	int informationRecieved { get; }
	float completionTime { get; }
	ElementGroup receiverGroup { get; }
	bool HasInformationTarget { get; }
	bool IsComplete { get; }
	Hashtable CaptureState();
	void AddIncomingSignal(Signal signal);
	void RemoveIncomingSignal(Signal signal);
	void AddPackets(InformationPacket[] packets, EngineUpdate iteration);
	void RemovePacket(InformationPacket packet, EngineUpdate iteration);
	bool CanReceive(ElementGroup group);
}

/// An obstacle that stops a signal of its group being dragged across it.
public interface ISignalBlock
{
	ElementGroup signalBlockGroup { get; }
	bool TestBlock(ElementGroup type, Vector3 start, Vector3 end, out Vector3 blockPoint, GameDisplay display);
}

/// The drawn shape of an element that a dragged signal line can hit.
public interface IElementCollider
{
	bool HitTestLine(Vector3 start, Vector3 end, ref Vector3 hitPoint, bool receiving);
}

/// A model whose silhouette the OutlineRenderer draws.
public interface IOutlineTarget
{
	float zOffset { get; }
	Matrix4x4 GetMatrix(int id);
	void UpdateOutline();
}
