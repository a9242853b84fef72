/*
 * Makes every CellTransmitter act as one pooled transmitter. Each instance registers with a single
 * static CellSharedData in Setup, and packet queries, state capture, packet add/remove, signal
 * updates and test sends are all forwarded to that shared object. The pool counts the packets held
 * at all registered cells and, on each update, hands them to the outgoing signals of all cells,
 * oldest signal first, picking the closest packet each time. After a change it writes the pooled
 * received and available totals back into every cell. Destroying any cell clears the static
 * instance, so the next Setup starts a new, empty pool.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class CellTransmitter : AbstractTransmitterReceiver
{
    public override int informationAvailable
    {
        get;protected set;
    }
    public override bool HasInformationTarget
    {
        get 
        {
            return false;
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
            // Setup assigns the Many type, so this is true after Setup; with another type, signals
            // stay enabled only while the cell has no outgoing signal.
            return transmitterType == TransmitterType.Many || _outgoing.Count == 0;
        }
    }
    public override void Setup(GameEngine engine)
    {
        // The first cell to set up creates the pool and later cells join it, so every cell set up
        // since the last OnDestroy shares one packet total.
        if (CellSharedData.instance == null)
        {
            CellSharedData.instance = new CellSharedData();
        }
        CellSharedData.instance.AddCell(this);
        // A MaxValue target keeps informationTarget minus any received count positive, so senders
        // working out the needed amount always find room here.
        informationTarget = Int32.MaxValue;
        transmitterType = TransmitterType.Many;
        signalType = SignalType.Cable;
        base.Setup(engine);
    }
    public override InformationPacket[] GetPackets()
    {
        // Returns the packets of every cell in the pool, not only those at this cell.
        return CellSharedData.instance.GetPackets(engine);
    }
    public override System.Collections.Hashtable CaptureState()
    {
        return CellSharedData.instance.CaptureState(engine);
    }
    protected void OnDestroy()
    {
        // Clears the pool shared by all cells; a later Setup creates a fresh one that holds only
        // cells set up after this point.
        CellSharedData.instance = null;
    }
    public override void AddPackets(InformationPacket[] packets, EngineUpdate iteration)
    {
        // The packets argument is not used; the pool recomputes its totals from the incoming
        // signals and the engine's packets at every cell.
        CellSharedData.instance.AddPackets(packets, engine);
    }
    public override void RemovePacket(InformationPacket removed, EngineUpdate iteration)
    {
        CellSharedData.instance.RemovePacket(removed, engine);
    }
    public override void UpdateSignals(EngineUpdate iteration)
    {
        // An update from any one cell distributes the whole pool across the outgoing signals of
        // all cells, while only this cell dispatches its updated event.
        CellSharedData.instance.UpdateAvailable(iteration, engine);
        DispatchUpdated();
    }
    public override void TestReceived(int sendAmount, List<Signal> signals, Dictionary<IReceiver, int> received)
    {
        CellSharedData.instance.TestReceived(sendAmount, signals, received);
    }
    class CellSharedData
    {
        /// <summary>
        /// The one pool, created by the first Setup and cleared by OnDestroy.
        /// </summary>
        public static CellSharedData instance;
        /// <summary>
        /// Sum of informationAmount over the incoming signals of all cells, set by Calculate.
        /// </summary>
        public int informationRecieved;
        /// <summary>
        /// Number of packets held across all cells, set by CalculateAvailable.
        /// </summary>
        public int informationAvailable;
        private List<CellTransmitter> _cells;
        public CellSharedData()
        {
            informationRecieved = 0;
            informationAvailable = 0;
            _cells = new List<CellTransmitter>();
        }
        /// <summary>
        /// A dry run of a send, walking each cell's outgoing signals in list order. Receivers
        /// already at their target are skipped. Each other signal that would carry something is
        /// added to signals, and its amount is charged both to the received map and to the shared
        /// sendAmount budget. Example: with sendAmount 3, a first receiver needing 2 gets 2 and a
        /// second needing 4 gets min(4, 1) = 1. Transmitter-receivers then recurse with what they
        /// got.
        /// </summary>
        public void TestReceived(int sendAmount, List<Signal> signals, Dictionary<IReceiver, int> received)
        {
            int totalSent = 0;
            for (int i = 0, icount = _cells.Count; i < icount; i++)
            {
                CellTransmitter transmitter = _cells[i];
                int j = 0, jcount = transmitter._outgoing.Count;
                for (; j < jcount; j++)
                {
                    Signal signal = transmitter._outgoing[j];
                    IReceiver receiver = signal.to;
                    if(receiver.HasInformationTarget)
                    {
                        continue;
                    }
                    // received must already hold an entry for every receiver reached here, or the
                    // indexer throws KeyNotFoundException.
                    int needed = receiver.informationTarget - received[receiver];
                    int canSend = Mathf.Min(needed, sendAmount - totalSent);
                    if (needed > 0 && canSend > 0)
                    {
                        signals.Add(signal);
                        received[receiver] += canSend;
                        totalSent += canSend;
                        if (receiver is AbstractTransmitterReceiver)
                        {
                            (receiver as AbstractTransmitterReceiver).TestReceived(canSend, signals, received);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The available count is refreshed first so it agrees with the packet lists added below.
        /// Each cell's packets go under its creationID and all of them together under
        /// "sharedPackets". Hashtable.Add throws on a repeated key, so creationIDs must be distinct
        /// and must not equal either string key.
        /// </summary>
        public System.Collections.Hashtable CaptureState(GameEngine engine)
        {
            CalculateAvailable(engine);
            Hashtable outtable = new System.Collections.Hashtable();
            outtable.Add("informationAvailable", informationAvailable);
            List<InformationPacket> packets = new List<InformationPacket>();
            for (int i = 0, icount = _cells.Count; i < icount; i++)
            {
                CellTransmitter child = _cells[i];
                InformationPacket[] childPackets = engine.GetPacketsAtElement(child);
                outtable.Add(child.creationID, childPackets);
                packets.AddRange(childPackets);
            }
            outtable.Add("sharedPackets", packets.ToArray());
            return outtable;
        }
        public InformationPacket[] GetPackets(GameEngine engine)
        {
            List<InformationPacket> packets = new List<InformationPacket>();
            for (int i = 0, icount = _cells.Count; i < icount; i++)
            {
                CellTransmitter child = _cells[i];
                InformationPacket[] childPackets = engine.GetPacketsAtElement(child);
                packets.AddRange(childPackets);
            }
            return packets.ToArray();
        }
        public void AddPackets(InformationPacket[] packets, GameEngine engine)
        {
            // The packets are not used; Calculate recomputes everything from scratch.
            Calculate(engine);
        }
        public void RemovePacket(InformationPacket packet, GameEngine engine)
        {
            Calculate(engine);
        }
        /// <summary>
        /// Sums the incoming signal amounts of all cells and recounts the available packets. It
        /// then copies both totals into every cell and raises each cell's changed event, so all
        /// cells report the same figures.
        /// </summary>
        private void Calculate(GameEngine engine)
        {
            informationRecieved = 0;
            foreach (CellTransmitter cell in _cells)
            {
                for (int i = 0, icount = cell._incoming.Count; i < icount; i++)
                {
                    Signal signal = cell._incoming[i];
                    informationRecieved += signal.informationAmount;
                }
            }
            CalculateAvailable(engine);
            foreach (CellTransmitter cell in _cells)
            {
                cell.informationRecieved = informationRecieved;
                cell.informationAvailable = informationAvailable;
                cell.DispatchChanged();
            }
        }
        private void CalculateAvailable(GameEngine engine)
        {
            informationAvailable = 0;
            foreach (CellTransmitter cell in _cells)
            {
                informationAvailable += engine.GetPacketsAtElement(cell).Length;
            }
        }
        /// <summary>
        /// Signals from all cells are sorted by creation time, so older signals are served first.
        /// Each receiver not yet at its target gets min(needed, unused packets) packets, chosen one
        /// at a time as the remaining packet closest to the signal. Example: with 3 pooled packets
        /// and two signals whose receivers each need 2, the older signal gets 2 and the newer gets
        /// 1.
        /// </summary>
        public void UpdateAvailable(EngineUpdate iteration, GameEngine engine)
        {
            //signals from packets to cells then to receivers
            List<InformationPacket> allPackets = new List<InformationPacket>();
            List<Signal> signals = new List<Signal>();
            foreach(CellTransmitter cell in _cells)
            {
                signals.AddRange(cell._outgoing);
                allPackets.AddRange(engine.GetPacketsAtElement(cell));
            }
            signals.Sort(Signal.CompareByCreationTime);
            // A separate list lets chosen packets be removed, while allPackets.Count stays the
            // pool size used for the packetsUsed budget.
            List<InformationPacket> remainingPackets = new List<InformationPacket>(allPackets);
            //allocate packets to all signals
            int j = 0, jcount = signals.Count, packetsUsed = 0;
            for (; j < jcount; j++)
            {
                Signal signal = signals[j];
                IReceiver receiver = signal.to;
                if (receiver.HasInformationTarget)
                {
                    continue;
                }
                int neededAmount = receiver.informationTarget - receiver.informationRecieved;
                int canSendAmount = Mathf.Min(neededAmount, allPackets.Count - packetsUsed);
                if (neededAmount > 0 && canSendAmount > 0)
                {
                    InformationPacket[] sendPackets = new InformationPacket[canSendAmount];
                    for (int i = 0; i < canSendAmount; i++)
                    {
                        //find closest packet and give to signal
                        InformationPacket closestPacket = Transmitter.GetPacketClosest(remainingPackets, signal);
                        sendPackets[i] = closestPacket;
                        remainingPackets.Remove(closestPacket);
                        packetsUsed++;
                    }
                    signal.AddPackets(sendPackets, iteration, true);
                }
            }
            // Recounted after the handout and copied into every cell; informationRecieved is not
            // recomputed here.
            CalculateAvailable(engine);
            foreach (CellTransmitter cell in _cells)
            {
                cell.informationAvailable = informationAvailable;
            }
        }
        public void AddCell(CellTransmitter cell)
        {
            _cells.Add(cell);
        }
    }
}
