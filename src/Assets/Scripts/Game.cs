/*
 * Runs a level's signal network and saves and loads levels as XML. GameEngine.Load gathers the
 * scene's elements, sorts them into objectives, placed signals and the transmitter, receiver and
 * block lists, and sets them up. It then turns each placed signal into a real connection. Each
 * create or remove is wrapped in UpdateStart and UpdateComplete: the work in between records
 * actions into EngineUpdate batches in _updates, which UpdateComplete merges, sorts, checks for
 * completion and publishes through EventEngineUpdated. LevelSerialiser.Encode writes every element
 * with its creation ID, transform and own properties. Decode rebuilds them in two passes so
 * references by ID resolve once every element exists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

[System.Serializable]
public class GameEngine : MonoBehaviour {
    public delegate void GameEngineEvent(GameEngine sender, Signal signal);
    public delegate void GameEnginePacketEvent(GameEngine sender, InformationPacket packet);
    /// <summary>
    /// The actions arrive already sorted; IsRemove tells listeners whether the batch came from a
    /// removal.
    /// </summary>
    public delegate void GameEngineUpdateEvent(GameEngine sender, AbstractUpdateAction[] updates, bool IsRemove);

    public event GameEngineEvent EventSetup;
    public event GameEngineEvent EventLevelComplete;
    public event GameEngineEvent EventSignalCreated;
    public event GameEngineEvent EventSignalRemoved;
    public event GameEngineUpdateEvent EventEngineUpdated;
    public event GameEnginePacketEvent EventPacketCreated;
    public event GameEnginePacketEvent EventPacketDestroyed;

    [HideInInspector]
    public int sessionId;
    [HideInInspector]
    public bool autoLoad;
    [HideInInspector]
    public bool playbackMode;

    /// <summary>
    /// Set by UpdateStart and read by UpdateComplete to pick the sort order for the batch.
    /// </summary>
    private bool _updateSignalRemoved;
    /// <summary>
    /// Recreated by UpdateStart; CreateUpdate appends to it, so updates must not be made before the
    /// first UpdateStart.
    /// </summary>
    private List<EngineUpdate> _updates;
    /// <summary>
    /// One reusable probe: HasSignal and GetSignal re-point it at each query and then locate it in
    /// signals with List.IndexOf, which uses Signal's equality.
    /// </summary>
    private Signal _testSignal;
    private float _timeStart;
    /// <summary>
    /// Stamped once by CheckGameComplete; from then on gameTime stays fixed at this minus
    /// _timeStart.
    /// </summary>
    private float _timeComplete;

    //number of signals that are not cells
    public int signalCount{
        get {
            int i = 0;
            int l = signals.Count;
            int count = 0;
            for (; i < l; i++){
                if (signals[i].type != SignalType.Cell){
                    count++;
                }
            }
            return count;
        }
    }

    public bool IsSetup{get; private set;}
    public bool IsComplete{get; private set;}

    public float gameTime{
        // Example: with a start at 10s and the clock at 25s this gives 15; after completion at 40s
        // it stays 30.
        get { return IsComplete ? _timeComplete - _timeStart : Time.time - _timeStart; }
    }

    public LevelVO level{get; private set;}
    public List<AbstractElement> elements{get; private set;}
    public List<ITransmitter> transmitters{get; private set;}
    public List<IReceiver> receivers{get; private set;}
    public List<ISignalBlock> signalBlocks{get; private set;}
    public List<Signal> signals{get; private set;}
    public List<RecordedAction> actions{get; private set;}
    public List<InformationPacket> packets{get; private set;}
    public Dictionary<int, AbstractObjective> objectives{get; private set;}

    /// <summary>
    /// The lists are built here so other components can query them before Load; elements is not
    /// created here and stays null until Load runs.
    /// </summary>
    protected void Awake(){
        IsComplete = false;
        IsSetup = false;
        _testSignal = new Signal(this, null, null, SignalType.Cable, true);
        transmitters = new List<ITransmitter>();
        receivers = new List<IReceiver>();
        signalBlocks = new List<ISignalBlock>();
        signals = new List<Signal>();
        actions = new List<RecordedAction>();
        packets = new List<InformationPacket>();
        objectives = new Dictionary<int, AbstractObjective>();

        if (autoLoad){
            //apply the zoom of the camera
            Transform cameraTransform = GameObject.FindGameObjectWithTag("GameCamera").transform;
            Vector3 pos = cameraTransform.position;
            // The orthographic size is derived from the camera's depth, e.g. z = -10 gives 10 ×
            // kPersToOrtho; it is set on both the Unity camera and the tk2d settings before the
            // tk2d matrix is rebuilt.
            float ortho = Mathf.Abs(pos.z) * GameDefs.kPersToOrtho;
            cameraTransform.camera.orthographicSize = ortho;
            cameraTransform.GetComponent<tk2dCamera>().CameraSettings.orthographicSize = ortho;
            cameraTransform.GetComponent<tk2dCamera>().UpdateCameraMatrix();
        }
    }

    protected void Start(){
        // Loads a blank level descriptor in Start, by which point every scene object's Awake has
        // run.
        if (autoLoad){
            Load(new LevelVO(0, 0, string.Empty, string.Empty));
            FindObjectOfType<BackgroundRenderer>().Activate();
        }
    }

    /// <summary>
    /// Intended to run once: the role lists are appended to rather than cleared, and objectives.Add
    /// throws on a repeated objective ID.
    /// </summary>
    public void Load(LevelVO level = null){
        this.level = level;
        List<PlacedSignal> placedSignals = new List<PlacedSignal>();
        elements = new List<AbstractElement>(FindObjectsOfType<AbstractElement>());

        //sort the elements into their roles
        int i = 0;
        // Objectives and placed signals are taken out of elements in place; i and l step back so
        // the item that shifts into slot i is not skipped.
        int l = elements.Count;
        for (; i < l; i++){
            AbstractElement element = elements[i];
            if (element is AbstractObjective){
                AbstractObjective objective = element as AbstractObjective;
                objectives.Add(objective.objectiveID, objective);
                elements.Remove(element);
                i--;
                l--;
            } else if (element is PlacedSignal){
                placedSignals.Add(element as PlacedSignal);
                elements.Remove(element);
                i--;
                l--;
            } else {
                // An element that implements several roles is added to each matching list.
                if (element is ITransmitter){
                    transmitters.Add(element as ITransmitter);
                }
                if (element is IReceiver){
                    receivers.Add(element as IReceiver);
                }
                if (element is ISignalBlock){
                    signalBlocks.Add(element as ISignalBlock);
                }
            }
        }

        // l is now the reduced count, so only role elements are set up here; objectives follow,
        // and EventSetup fires only after both.
        for (i = 0; i < l; i++){
            elements[i].Setup(this);
        }

        foreach (AbstractObjective objective in objectives.Values){
            objective.Setup(this);
        }

        IsSetup = true;
        if (EventSetup != null){
            EventSetup(this, null);
        }

        //create the signals placed in the level
        l = placedSignals.Count;
        // Each placed marker with both ends becomes a real signal through the full create path and
        // its GameObject is destroyed; a marker missing an end stays in the scene.
        for (i = 0; i < l; i++){
            PlacedSignal placed = placedSignals[i];
            if (placed.to != null && placed.from != null){
                CreateSignal(placed.from as ITransmitter, placed.to as IReceiver);
                Destroy(placed.gameObject);
            }
        }

        // The timer starts only after the placed signals are built.
        _timeStart = Time.time;
    }

    public void DispatchComplete(){
        // Does nothing until CheckGameComplete has set IsComplete; nothing here stops it
        // announcing more than once.
        if (IsComplete && EventLevelComplete != null){
            EventLevelComplete(this, null);
        }
    }

    public bool HasSignal(Signal s){
        return signals.Contains(s);
    }

    public bool HasSignal(ITransmitter t, IReceiver r){
        _testSignal.Setup(t, r);
        int index = signals.IndexOf(_testSignal);
        return index > -1;
    }

    public bool CanConnect(ITransmitter t, IReceiver r){
        // Rejects a self-link, a cell-to-cell link, a receiver that already has an information
        // target, a group the receiver cannot take, and an existing link; evaluation stops at the
        // first failing check.
        return !ReferenceEquals(r, t) && !(t is CellTransmitter && r is CellTransmitter) && !r.HasInformationTarget && r.CanReceive(t.transmitterGroup) && !HasSignal(t, r);
    }

    public InformationPacket CreatePacket(AbstractElement start, InformationPacket parent = null, EngineUpdate iteration = null, float startAngle = -20f){
        // The packet takes its current element's packetIndex as its order and the counter is
        // bumped, e.g. if packetIndex is 2 this packet gets 2 and the next one created there gets
        // 3.
        InformationPacket packet = new InformationPacket(start, parent);
        packet.order = packet.current.packetIndex;
        packet.current.packetIndex++;
        packet.angle = startAngle;
        packets.Add(packet);
        if (parent != null){
            parent.AddChild(packet);
        }
        if (iteration != null){
            // Recorded in the open update with false here, while RemovePacket records with true.
            iteration.AddAction(packet, false);
        }
        if (EventPacketCreated != null){
            EventPacketCreated(this, packet);
        }
        return packet;
    }

    public void RemovePacket(InformationPacket packet, EngineUpdate iteration = null){
        // A packet not in the list is ignored, so a second call does nothing and
        // EventPacketDestroyed fires only once.
        if (packets.Contains(packet)){
            packet.Destroy();
            packets.Remove(packet);
            if (iteration != null){
                iteration.AddAction(packet, true);
            }
            if (EventPacketDestroyed != null){
                EventPacketDestroyed(this, packet);
            }
        }
    }

    public InformationPacket[] GetPacketsAtElement(AbstractElement element){
        // Linear scan; returns an empty array, never null, when no packet sits at the element.
        List<InformationPacket> found = new List<InformationPacket>();
        for (int i = 0, l = packets.Count; i < l; i++){
            InformationPacket packet = packets[i];
            if (packet.current == element){
                found.Add(packet);
            }
        }
        return found.ToArray();
    }

    public InformationPacket[] GetPacketsAtSignal(Signal signal){
        List<InformationPacket> found = new List<InformationPacket>();
        for (int i = 0, l = packets.Count; i < l; i++){
            InformationPacket packet = packets[i];
            for (int j = 0, m = packet.signals.Count; j < m; j++){
                Signal s = packet.signals[j];
                if (s == signal){
                    found.Add(packet);
                    // The break counts a packet once even if its path holds the signal more than
                    // once.
                    break;
                }
            }
        }
        return found.ToArray();
    }

    public int GetNumOfPacketsAtElement(AbstractElement element){
        // Same match as GetPacketsAtElement, but counts without building an array.
        int count = 0;
        for (int i = 0, l = packets.Count; i < l; i++){
            InformationPacket packet = packets[i];
            if (packet.current == element){
                count++;
            }
        }
        return count;
    }

    //test which signals would be affected by a connection without making it
    public Signal[] TestSignalFlow(ITransmitter from, IReceiver to){
        List<Signal> result = new List<Signal>();
        // Only targets that are AbstractTransmitterReceiver are simulated; any other target gives
        // an empty array.
        if (to is AbstractTransmitterReceiver){
            // A snapshot of each receiver's current informationRecieved count is passed into the
            // simulation.
            Dictionary<IReceiver, int> received = new Dictionary<IReceiver, int>();
            for (int i = 0, l = receivers.Count; i < l; i++){
                received.Add(receivers[i], receivers[i].informationRecieved);
            }
            AbstractTransmitterReceiver transmitterReceiver = to as AbstractTransmitterReceiver;
            // The amount is what the source would send: a cell counts its own packets, any other
            // transmitter the packets currently at it.
            int amount = from is CellTransmitter ? (from as CellTransmitter).GetPackets().Length : GetPacketsAtElement(from as AbstractElement).Length;
            transmitterReceiver.TestReceived(amount, result, received);
        }
        return result.ToArray();
    }

    public Signal GetSignal(ITransmitter from, IReceiver to){
        _testSignal.Setup(from, to);
        int index = signals.IndexOf(_testSignal);
        // Returns the stored instance, not the probe, or null when no match exists.
        if (index > -1){
            return signals[index];
        }
        return null;
    }

    public Signal CreateSignal(ITransmitter from, IReceiver to){
        // Public entry for a new link: the add is batched, propagation starts from the transmitter
        // at depth 0, and the sorted actions are published; an existing link returns null and
        // opens no batch.
        Signal signal = new Signal(this, from, to);
        signal = CreateSignal(signal);
        if (signal != null){
            UpdateStart(false);
            UpdateSignals(signal.from, 0, false);
            UpdateComplete(false);
        }
        return signal;
    }

    public Signal CreateSignal(Signal signal){
        // Lower-level add with no batch: registers the signal on both ends and raises
        // EventSignalCreated, returning null for a signal already in the list.
        if (!signals.Contains(signal)){
            signals.Add(signal);
            signal.to.AddIncomingSignal(signal);
            signal.from.AddOutgoingSignal(signal);
            if (EventSignalCreated != null){
                EventSignalCreated(this, signal);
            }
            return signal;
        }
        return null;
    }

    public void RemoveSignal(Signal toRemove){
        UpdateStart(true);
        _RemoveSignal(toRemove);
        UpdateComplete(true);
    }

    public void RemoveSignals(IEnumerable<Signal> toRemove){
        // All removals share one batch, so listeners get a single EventEngineUpdated for the whole
        // set.
        UpdateStart(true);
        foreach (Signal signal in toRemove){
            _RemoveSignal(signal);
        }
        UpdateComplete(true);
    }

    private void _RemoveSignal(Signal toRemove){
        // Must run inside UpdateStart and UpdateComplete. Packets are peeled from the deepest hop
        // back to the removed signal's own place in each path. Example: a path [A, X, B, C] with X
        // removed (index 1) and maxDepth 3 is handled at depth 3 (C), 2 (B), then 1 (X); A at
        // depth 0 is untouched because it comes before X.
        if (!signals.Contains(toRemove)){
            return;
        }
        EngineUpdate update = CreateUpdate(0, true);
        List<InformationPacket> packetsToRemove = new List<InformationPacket>(toRemove.GetPacketsToRemove());

        //find the deepest signal chain
        int maxDepth = -1;
        int i = packetsToRemove.Count - 1;
        for (; i >= 0; i--){
            InformationPacket packet = packetsToRemove[i];
            // maxDepth is the last index of the longest path, or -1 when there is nothing to
            // remove, which skips the loop below.
            maxDepth = Mathf.Max(maxDepth, packet.signals.Count - 1);
        }

        //remove packets from the deepest signals first
        for (int depth = maxDepth; depth >= 0; depth--){
            for (i = packetsToRemove.Count - 1; i >= 0; i--){
                InformationPacket packet = packetsToRemove[i];
                // Skips packets already destroyed on a deeper pass.
                if (packet.IsDead){
                    continue;
                }
                int signalIndex = packet.signals.IndexOf(toRemove);
                if (packet.signals.Count - 1 >= depth && signalIndex > -1 && depth >= signalIndex){
                    Signal signal = packet.signals[depth];
                    // When the signal returns false, the packet itself is destroyed and recorded
                    // in the same update.
                    if (!signal.RemovePacket(packet, update, depth)){
                        RemovePacket(packet, update);
                    }
                    // Any signal left with no information is dropped from the network, torn down
                    // and recorded, even if it is not the one being removed.
                    if (signal.informationAmount == 0 && signals.Contains(signal)){
                        signals.Remove(signal);
                        signal.Remove();
                        update.AddAction(signal);
                        if (EventSignalRemoved != null){
                            EventSignalRemoved(this, signal);
                        }
                    }
                }
            }
        }

        //update the transmitters that are affected
        for (i = transmitters.Count - 1; i >= 0; i--){
            ITransmitter transmitter = transmitters[i];
            if (ReferenceEquals(transmitter, toRemove.from) || transmitter.GetPackets().Length > 0){
                UpdateSignals(transmitter, 1, false);
            }
        }
    }

    private void UpdateStart(bool signalRemoved){
        // Opens a batch; the flag chooses the sort used in UpdateComplete.
        _updateSignalRemoved = signalRemoved;
        _updates = new List<EngineUpdate>();
    }

    internal EngineUpdate UpdateSignals(ITransmitter transmitter, int depth = 0, bool remove = false){
        // Each call appends its own EngineUpdate to the open batch, so it must run between
        // UpdateStart and UpdateComplete.
        EngineUpdate update = CreateUpdate(depth, remove);
        transmitter.UpdateSignals(update);
        return update;
    }

    private EngineUpdate CreateUpdate(int depth, bool remove){
        // A depth of -1 means one deeper than the last update made, e.g. 3 after an update at
        // depth 2, or 0 in an empty batch; the second constructor argument is the update's
        // position in the batch.
        if (depth == -1){
            depth = _updates.Count > 0 ? _updates[_updates.Count - 1].depth + 1 : 0;
        }
        EngineUpdate update = new EngineUpdate(depth, _updates.Count, remove);
        _updates.Add(update);
        return update;
    }

    private void UpdateComplete(bool isRemove){
        // An empty batch raises nothing and skips the completion check.
        if (_updates.Count > 0){
            List<AbstractUpdateAction> allActions = new List<AbstractUpdateAction>();
            for (int i = 0, l = _updates.Count; i < l; i++){
                allActions.AddRange(_updates[i].actions);
            }
            if (_updateSignalRemoved){
                // List.Sort is not stable, so the comparers carry their own final tie-breakers.
                allActions.Sort(CompareForRemove);
            } else {
                allActions.Sort(CompareForCreate);
            }
            // Completion is checked before the event so listeners already see the new IsComplete.
            CheckGameComplete();
            if (EventEngineUpdated != null){
                EventEngineUpdated(this, allActions.ToArray(), isRemove);
            }
        }
    }

    private void CheckGameComplete(){
        // Once set, IsComplete is never cleared here, so _timeComplete is stamped only on the
        // first success.
        if (IsComplete){
            return;
        }
        bool complete = true;
        // Every receiver except Shards must report IsComplete; with no receivers the level counts
        // as complete straight away.
        for (int i = 0, l = receivers.Count; i < l; i++){
            IReceiver receiver = receivers[i];
            if (!receiver.IsComplete && !(receiver is Shard)){
                complete = false;
                break;
            }
        }
        IsComplete = complete;
        if (IsComplete){
            _timeComplete = Time.time;
        }
    }

    private static int CompareForRemove(AbstractUpdateAction u1, AbstractUpdateAction u2){
        // Orders by depth ascending, then depth2 descending, then index; e.g. two depth-1 actions
        // with depth2 3 and 1 come out 3 first.
        if (u1.depth < u2.depth){return -1;}
        if (u2.depth < u1.depth){return 1;}
        if (u1.depth2 > u2.depth2){return -1;}
        if (u2.depth2 > u1.depth2){return 1;}
        if (u1.index < u2.index){return -1;}
        if (u2.index < u1.index){return 1;}
        return 0;
    }

    private static int CompareForCreate(AbstractUpdateAction u1, AbstractUpdateAction u2){
        // Same as the removal order except that depth2 ascends and masterIndex breaks any
        // remaining tie.
        if (u1.depth < u2.depth){return -1;}
        if (u2.depth < u1.depth){return 1;}
        if (u1.depth2 < u2.depth2){return -1;}
        if (u2.depth2 < u1.depth2){return 1;}
        if (u1.index < u2.index){return -1;}
        if (u2.index < u1.index){return 1;}
        if (u1.masterIndex < u2.masterIndex){return -1;}
        if (u2.masterIndex < u1.masterIndex){return 1;}
        return 0;
    }
}

/// <summary>
/// Result of Decode: session ID, elements in file order, and nextCreationID, which Decode sets to
/// the highest ID in use rather than one past it.
/// </summary>
public class Level {
    public int nextCreationID;

    public Level(int sessionId, AbstractElement[] elements, int nextCreationID){
        this.elements = elements;
        this.sessionId = sessionId;
        this.nextCreationID = nextCreationID;
    }

    public int sessionId {get;private set;}
    public AbstractElement[] elements {get;private set;}
}

//static class that serialises/deserialises a level to/from XML
public static class LevelSerialiser {

    //sorth creationIDs. -ve celles head to end
    private static int CompareCreationIDs(AbstractElement e1, AbstractElement e2){
        // -1 marks an unset ID and sorts after all real IDs, e.g. [5, -1, 2] becomes [2, 5, -1].
        if (e1.creationID == -1)return e2.creationID == -1 ? 0 : 1;
        if (e2.creationID == -1)return -1;
        if (e1.creationID < e2.creationID){return -1;}
        if (e1.creationID > e2.creationID){return 1;}
        return 0;
    }

    //Encode the current level in the scene as XML. Include some info on the session (ID), and camera (Z for unified zoom level) 
    public static string Encode(int sessionId, float cameraZ){
        // Ends one past the highest ID in the scene, e.g. IDs 2, 5 and -1 give 6.
        int nextCreationID = 0;
        // Numbers use the invariant culture so Decode's invariant parsing reads them back in any
        // locale.
        string xml = "<level version=\""+LevelEditorDefs.kVersion+"\" sessionId=\""+sessionId+"\" cameraZ=\""+cameraZ.ToString(CultureInfo.InvariantCulture)+"\" >";

        List<AbstractElement> elements = new List<AbstractElement>(GameObject.FindObjectsOfType<AbstractElement>());

        if (elements.Count > 0)
        {
            elements.Sort(CompareCreationIDs);
            foreach (AbstractElement e in elements){
                nextCreationID = Mathf.Max(nextCreationID, e.creationID + 1);
            }
        }

        //fix dupliate or invalid ids to be highest
        int last = -1;
        for (int i = 0, l = elements.Count; i < l; i++){
            AbstractElement e = elements[i];
            // Duplicates sit next to each other after the sort, so only later copies are
            // renumbered; e.g. [1, 1, 3, -1] with next 4 becomes [1, 4, 3, 5].
            if (e.creationID == -1 || e.creationID == last){
                e.creationID = nextCreationID;
                nextCreationID++;
            } else {
                last = e.creationID;
            }
        }

        // Re-sorted so renumbered elements are written after the rest.
        elements.Sort(CompareCreationIDs);

        for (int i = 0, l = elements.Count; i < l; i++){
            AbstractElement e = elements[i];
            // The type attribute holds the element's runtime type name, which Decode maps to a
            // prefab; each key from Serialize becomes one extra attribute.
            Hashtable ht = e.Serialize();
            Vector3 pos = e.transform.localPosition;
            Vector3 scale = e.transform.localScale;
            Vector3 rot = e.transform.localEulerAngles;
            string positionStr = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", pos.x, pos.y, pos.z);
            string scaleStr = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", scale.x, scale.y, scale.z);
            string rotationStr = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", rot.x, rot.y, rot.z);

            //basic element properties
            string elementStr = "\n\t<element id=\""+e.creationID+"\" type=\"" + e.GetType() + "\" position=\"" + positionStr + "\" scale=\"" + scaleStr + "\" rotation=\"" + rotationStr + "\" ";
            //add element specific props
            foreach (DictionaryEntry kvp in ht){
                elementStr += kvp.Key + "=\"" + System.Convert.ToString(kvp.Value, CultureInfo.InvariantCulture) + "\" ";
            }
            xml += elementStr + "/>";
        }
        xml = xml + "\n</level>";

        return xml;
    }

    /// <summary>
    /// Works in two passes: every element is first instantiated from its type's prefab, placed and
    /// given an ID, then each is deserialized with the full ID map so it can refer to elements
    /// later in the file. It also repositions and rezooms cameraGame.
    /// </summary>
    public static Level Decode(string xml, Hashtable resourceLookup, Camera cameraGame, LoadDelegate<AbstractElement> loadFunc = null){
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(xml);
        int index = 0;
        // Taking the last child skips an XML declaration that comes before the level root.
        XmlNode levelNode = doc.LastChild;
        AbstractElement[] loadedElements = new AbstractElement[levelNode.ChildNodes.Count];

        List<AbstractElement> unaddedElements = new List<AbstractElement>();
        Dictionary<int, AbstractElement> idToElement = new Dictionary<int, AbstractElement>();
        Dictionary<AbstractElement, XmlNode> elementToXmlNode = new Dictionary<AbstractElement, XmlNode>();

        float version = float.Parse(levelNode.Attributes["version"].InnerText, CultureInfo.InvariantCulture);

        //use the camera z if it exists
        float zoomZ = levelNode.Attributes["cameraZ"] != null ? float.Parse(levelNode.Attributes["cameraZ"].InnerText, CultureInfo.InvariantCulture) : -10f;
        // A missing cameraZ falls back to -10; the size is |z| × kPersToOrtho, the same rule Awake
        // uses.
        tk2dCamera cam = cameraGame.GetComponent<tk2dCamera>();
        float ortho = Mathf.Abs(zoomZ * GameDefs.kPersToOrtho);
        //ensure it is apllied
        Vector3 pos = cameraGame.transform.position;
        pos.z = zoomZ;
        cameraGame.transform.position = pos;
        cameraGame.camera.orthographicSize = ortho;
        cam.CameraSettings.orthographicSize = ortho;
        cam.CurrentResolutionOverride.scale = ApplicationController.scale;

        //first build all elements
        int nextCreationID = -1;
        // Files of version 1 or lower have their positions remapped below.
        bool updateScaling = (version <= 1f);
		foreach (XmlNode node in levelNode.ChildNodes){
            string type = node.Attributes["type"].InnerText;
            // resourceLookup turns the saved type name into a prefab name; loadFunc, when given,
            // replaces the default instantiation.
            string resource = "Prefabs/Game/Elements/" + resourceLookup[type];
            string[] position = node.Attributes["position"].InnerText.Split(',');
            string[] scale = node.Attributes["scale"].InnerText.Split(',');
            string[] rotation = node.Attributes["rotation"].InnerText.Split(',');
            int creationID = int.Parse(node.Attributes["id"].InnerText);
            AbstractElement element = loadFunc != null ? loadFunc(resource) : UtilsGeneric.InstantiateResource<AbstractElement>(resource);

            //check for duplicate
            if (!idToElement.ContainsKey(creationID) && creationID != -1){
                // The first element with an ID keeps it; -1 and later duplicates are parked at -1
                // and renumbered after the loop.
                element.creationID = creationID;
                idToElement.Add(element.creationID, element);
                nextCreationID = Mathf.Max(nextCreationID, creationID);
            } else {
                element.creationID = -1;
                unaddedElements.Add(element);
                Debug.LogWarning("Missing or duplicate creation id");
            }

            //store data to deserialise after
            elementToXmlNode.Add(element, node);

            //set position, rotatation and scale. set the global so that all are at the same zoom (assume project set to same resolution)
            element.transform.localPosition = new Vector3(float.Parse(position[0], CultureInfo.InvariantCulture), float.Parse(position[1], CultureInfo.InvariantCulture), float.Parse(position[2], CultureInfo.InvariantCulture));
            element.transform.localScale = new Vector3(float.Parse(scale[0], CultureInfo.InvariantCulture), float.Parse(scale[1], CultureInfo.InvariantCulture), float.Parse(scale[2], CultureInfo.InvariantCulture));
            element.transform.localEulerAngles = new Vector3(float.Parse(rotation[0], CultureInfo.InvariantCulture), float.Parse(rotation[1], CultureInfo.InvariantCulture), float.Parse(rotation[2], CultureInfo.InvariantCulture));

            //for old levels update positions and assume zero zoom so all levels look the same.
            if (updateScaling){
                // Projects the saved position to screen space through the GUI camera and back
                // through the game camera, so it keeps its screen spot under the new zoom.
                Camera cameraGUI = GameObject.FindGameObjectWithTag("GameCameraGUI").camera;
                Vector3 guiPos = cameraGUI.WorldToScreenPoint(element.transform.localPosition);
                element.transform.localPosition = cameraGame.ScreenToWorldPoint(guiPos);
            }

            loadedElements[index] = element;
            index++;
        }

        foreach (AbstractElement e in unaddedElements){
            // Parked elements get consecutive IDs above the highest valid one, e.g. valid IDs up
            // to 7 and two parked give 8 and 9; with no valid IDs they start at 0.
            e.creationID = nextCreationID + 1;
            nextCreationID++;
            idToElement.Add(e.creationID, e);
        }

		//then we can go back and deserialsie with knowledge of all children
		foreach (KeyValuePair<AbstractElement, XmlNode> kvp in elementToXmlNode){
            // Runs only after every ID is known, so references to any element in the file can
            // resolve.
            kvp.Key.Deserialize(kvp.Value, idToElement);
        }

        int sessionId = int.Parse(levelNode.Attributes["sessionId"].InnerText);
        // nextCreationID here is the highest assigned ID, or -1 for a level with no elements.
        Level level = new Level(sessionId, loadedElements, nextCreationID);
        return level;
    }

}
