/*
 * Records display changes from a game step into numbered depth buckets, then replays them in order
 * as a Unity coroutine. Callers add packet creates, removes and moves, signal amounts and
 * removals, and element property tables to the current bucket, and NextDepth opens the next one.
 * Run first links each packet's consecutive Move entries across depths to choose easing, then
 * plays every depth: starting element states, removals, signal amounts, staggered packet
 * animations, a split wait with signal removal in the middle, packet creation and final element
 * states. Buckets come from a static pool that all instances share, and Reset returns them to it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

public class DisplayUpdate {

	/// <summary>
	/// All changes recorded for one depth, keyed so that each signal, element or packet has at most
	/// one entry per dictionary.
	/// </summary>
	class DepthVO {

		/// <summary>
		/// Shared by every DisplayUpdate; each DisplayUpdate constructor replaces this list through
		/// Init.
		/// </summary>
		private static List<DepthVO> _pool;

		public Dictionary<Signal, int> signals;
		public List<Signal> signalRemove;
		/// <summary>
		/// Counts non-Rotate moves per signal at this depth: the first gets 0, the next 1, and so
		/// on.
		/// </summary>
		public Dictionary<Signal, int> signalUpdateIndex;

		public Dictionary<AbstractElement, Hashtable> elementsTo;
		public Dictionary<AbstractElement, Hashtable> elementsFrom;

		public Dictionary<InformationPacket, PacketMoveVO> packetMoves;
		public List<InformationPacket> packetRemove;
		public List<InformationPacket> packetCreate;

		public int depth;

		public DepthVO(int depth) {
			this.depth = depth;
			signals = new Dictionary<Signal, int>();
			signalRemove = new List<Signal>();
			signalUpdateIndex = new Dictionary<Signal, int>();
			elementsTo = new Dictionary<AbstractElement, Hashtable>();
			elementsFrom = new Dictionary<AbstractElement, Hashtable>();
			packetMoves = new Dictionary<InformationPacket, PacketMoveVO>();
			packetCreate = new List<InformationPacket>();
			packetRemove = new List<InformationPacket>();
		}

		/// <summary>
		/// Clears every collection so a pooled object carries nothing over from its last use.
		/// </summary>
		public void Reset(int depth) {
			this.depth = depth;
			signals.Clear();
			signalRemove.Clear();
			signalUpdateIndex.Clear();
			elementsTo.Clear();
			elementsFrom.Clear();
			packetMoves.Clear();
			packetCreate.Clear();
			packetRemove.Clear();
		}

		public static void Init(int poolSize) {
			_pool = new List<DepthVO>();
			for (int i = 0; i < poolSize; i++) {
				_pool.Add(new DepthVO(0));
			}
		}

		/// <summary>
		/// Takes the first pooled object, or builds a new one when the pool is empty, so retrieval
		/// works at any pool size.
		/// </summary>
		public static DepthVO Retrieve(int depth) {
			DepthVO vo = _pool.Count > 0 ? _pool[0] : new DepthVO(0);
			vo.Reset(depth);
			if (_pool.Count > 0) _pool.RemoveAt(0);
			return vo;
		}

		/// <summary>
		/// Does not check for duplicates, so releasing the same object twice puts it in the pool
		/// twice.
		/// </summary>
		public static void Release(DepthVO vo) {
			_pool.Add(vo);
		}

	}

	public enum MoveType { Move, Rotate, Jump, Spiral }

	/// <summary>
	/// One packet's move at one depth; sequenceIndex, easeType and next stay unset until Run fills
	/// them.
	/// </summary>
	class PacketMoveVO {

		public MoveType type;
		public float angle;
		public InformationPacket packet;
		public int updateIndex;
		public AbstractElement from;
		public AbstractElement to;
		public float delay;
		public bool remove;
		public int sequenceIndex;
		public EaseType easeType;
		public PacketMoveVO next;

		public PacketMoveVO(InformationPacket packet, MoveType type, float angle, int updateIndex, AbstractElement from, AbstractElement to, float delay = 0, bool remove = false) {
			this.packet = packet;
			this.type = type;
			this.angle = angle;
			this.updateIndex = updateIndex;
			this.from = from;
			this.to = to;
			this.delay = delay;
			this.remove = remove;
		}

	}

	/// <summary>
	/// Once set, this stays set until Reset, and Run then plays every animation instantly with no
	/// waits.
	/// </summary>
	private bool _skip;
	private int _depth;

	private DepthVO _currentDepth;
	private List<DepthVO> _depths;

	public DisplayUpdate(int poolSize = 6) {
		DepthVO.Init(poolSize);
		_skip = false;
		_depth = 0;
		_depths = new List<DepthVO>();
		_currentDepth = DepthVO.Retrieve(0);
		_depths.Add(_currentDepth);
	}

	public void Reset() {
		for(int i = 0, l = _depths.Count; i < l; i++){
			DepthVO.Release(_depths[i]);
		}
		_depths.Clear();
		_skip = false;
		_depth = 0;
		_currentDepth = DepthVO.Retrieve(0);
		_depths.Add(_currentDepth);
	}

	public void Skip() {
		_skip = true;
	}

	public void NextDepth() {
		_depth++;
		_currentDepth = DepthVO.Retrieve(_depth);
		_depths.Add(_currentDepth);
	}

	public void AddPacketCreate(InformationPacket packet) {
		_currentDepth.packetCreate.Add(packet);
	}

	public void AddPacketRemove(InformationPacket packet) {
		_currentDepth.packetRemove.Add(packet);
	}

	/// <summary>
	/// Rotate moves do not advance the signal's counter. Three Move calls for one signal on three
	/// packets get update indexes 0, 1 and 2.
	/// </summary>
	public void AddPacketMove(InformationPacket packet, Signal signal, float targetAngle, MoveType type, AbstractElement from, AbstractElement to, float delay = 0, bool isRemove = false){
		if (type != MoveType.Rotate) {
			if (_currentDepth.signalUpdateIndex.ContainsKey(signal)) {
				_currentDepth.signalUpdateIndex[signal]++;
			} else {
				_currentDepth.signalUpdateIndex.Add(signal, 0);
			}
		}

		// A packet keeps one move per depth. Later calls overwrite the angle and can only turn
		// remove on. Move always wins the type, and other types replace only Rotate, so Jump never
		// replaces Move. From, to, delay and updateIndex keep the first call's values.
		if (_currentDepth.packetMoves.ContainsKey(packet)) {
			PacketMoveVO move = _currentDepth.packetMoves[packet];
			move.angle = targetAngle;
			if (isRemove) move.remove = true;
			if(type == MoveType.Move){
				move.type = type;
			} else if (move.type == MoveType.Rotate){
				move.type = type;
			}
		} else{
			_currentDepth.packetMoves.Add(packet, new PacketMoveVO(packet, type, targetAngle, _currentDepth.signalUpdateIndex.ContainsKey(signal) ? _currentDepth.signalUpdateIndex[signal] : 0, from, to, delay, isRemove));
		}
	}

	public void AddSignalRemove(Signal signal) {
		if (!_currentDepth.signalRemove.Contains(signal)) {
			_currentDepth.signalRemove.Add(signal);
		}
	}

	/// <summary>
	/// The last amount given for a signal at this depth wins.
	/// </summary>
	public void AddSignalUpdate(Signal signal, int amount) {
		if (!_currentDepth.signals.ContainsKey(signal)) {
			_currentDepth.signals.Add(signal, amount);
		} else {
			_currentDepth.signals[signal] = amount;
		}
	}

	/// <summary>
	/// The last table given for an element and phase wins; isTo picks the end-of-depth table over
	/// the start one.
	/// </summary>
	public void AddElement(AbstractElement element, Hashtable props, bool isTo) {
		Dictionary<AbstractElement, Hashtable> dict = isTo ? _currentDepth.elementsTo : _currentDepth.elementsFrom;
		if (dict.ContainsKey(element)) {
			dict[element] = props;
		} else {
			dict.Add(element, props);
		}
	}

	/// <summary>
	/// Yields WaitForSeconds between phases unless prewarm or _skip is set, in which case it runs
	/// to the end in one step.
	/// </summary>
	public IEnumerator Run(GameDisplay display, bool prewarm, int worldID) {

		Dictionary<InformationPacket, List<PacketMoveVO>> packetSequences = new Dictionary<InformationPacket, List<PacketMoveVO>>();
		Dictionary<InformationPacket, int> packetIndices = new Dictionary<InformationPacket, int>();
		//figure out the "sequences" of moves so we know what ease in and out to apply
		int i = 0;
		int l = _depths.Count;
		while(i < l){
			DepthVO depth = _depths[i];
			// Counts consecutive Moves per packet across depths. A Move takes the current count
			// and increments it; any other type takes it and resets it to 0. For example, Move,
			// Move, Jump, Move gets 0, 1, 2, 0.
			foreach (KeyValuePair<InformationPacket, PacketMoveVO> kvp in depth.packetMoves) {
				InformationPacket packet = kvp.Key;
				if (!packetSequences.ContainsKey(packet)) {
					packetSequences.Add(packet, new List<PacketMoveVO>());
					packetIndices.Add(packet, 0);
				}
				PacketMoveVO vo = kvp.Value;
				vo.sequenceIndex = packetIndices[packet];
				if (vo.type == MoveType.Move) {
					packetIndices[packet]++;
				} else {
					packetIndices[packet] = 0;
				}
				packetSequences[packet].Add(vo);
			}
			i++;
		}
		foreach (KeyValuePair<InformationPacket, List<PacketMoveVO>> kvp in packetSequences) {
			List<PacketMoveVO> moves = kvp.Value;
			int li = 0;
			int j = 0;
			int k = moves.Count;
			while (j < k) {

				PacketMoveVO current = moves[j];
				PacketMoveVO next = (j + 1 < k) ? moves[j + 1] : null;
				if (current.type == MoveType.Move && next != null && next.type == MoveType.Move) {
					current.next = next;
				}

				// li, ci and ni are the previous, current and next indexes, with ni set to 0 when
				// the next entry is not a Move. For the run 0, 1, 2, the first entry (li 0, ci 0,
				// ni 1) gets EaseInQuad, the middle gets Linear, and the last (li 1, ci 2, ni 0)
				// gets EaseOutQuad. A lone Move (0, 0, 0) gets EaseInOutQuad.
				int ci = current.sequenceIndex;
				int ni = (next == null || next.type != MoveType.Move ? 0 : next.sequenceIndex);
				if (li >= ci && ci >= ni) {
					current.easeType = EaseType.EaseInOutQuad;
				} else if (li >= ci && ci < ni) {
					current.easeType = EaseType.EaseInQuad;
				} else if (li < ci && ci >= ni) {
					current.easeType = EaseType.EaseOutQuad;
				} else if (li < ci && ci < ni) {
					current.easeType = EaseType.Linear;
				}

				li = current.sequenceIndex;
				j++;

			}
		}

		l = _depths.Count;
		i = 0;
		while(i < l){

			DepthVO depth = _depths[i];

			//setup element display states
			foreach (KeyValuePair<AbstractElement, Hashtable> kvp in depth.elementsFrom) {
				// Starting states are applied before any packet moves.
				kvp.Key.display.UpdateDisplay(kvp.Value, prewarm || _skip);
			}

			foreach (InformationPacket p in depth.packetRemove) {
				display.RemovePacket(p);
			}

			foreach (KeyValuePair<Signal, int> kvp in depth.signals) {
				SignalDisplay sd = display.GetSignalDisplay(kvp.Key);
				if (sd != null) {
					sd.SetAmount(kvp.Value);
				}
			}


			// Starting at Jump means the first Move in a depth is never delayed.
			MoveType lastType = MoveType.Jump;
			float moveTime = InformationPacketDisplay.kMoveTimeMax;
			float rotateTime = 0;
			float delayOffset = 0;
			bool moveSet = false;
			bool playedRemove = false;
			foreach (KeyValuePair<InformationPacket, PacketMoveVO> kvp in depth.packetMoves) {
				PacketMoveVO move = kvp.Value;
				InformationPacketDisplay pd = display.GetPacketDisplay(kvp.Key);
				if (pd != null) {
					// Back-to-back Moves are staggered by 0.05 s each, and delayOffset adds up the
					// stagger so the later wait can subtract it.
					if (move.type == MoveType.Move && lastType == MoveType.Move) {
						if (!prewarm && !_skip) yield return new WaitForSeconds(0.05f);
						delayOffset += 0.05f;
					}
					float t = 0;
					switch (move.type) {
						case MoveType.Spiral:
						case MoveType.Move:
							t = pd.MoveTo(move.to, move.from, move.updateIndex, prewarm || _skip, move.angle, move.easeType, move.remove, move.next != null);
							// moveTime starts at kMoveTimeMax and drops to the shortest returned
							// move time.
							moveTime = Mathf.Min(moveTime, t);
							moveSet = true;
							if (move.remove && !playedRemove) {
								playedRemove = true;
								GameAudio.instance.PlaySignalRemove(worldID);
							}
							break;
						case MoveType.Jump:
							move.packet.angle = move.angle;
							t = pd.JumpTo(move.to, move.from, move.updateIndex, prewarm || _skip);
							rotateTime = Mathf.Max(rotateTime, t);
							break;
						case MoveType.Rotate:
							t = pd.RotateTo(move.angle, move.delay, prewarm || _skip);
							rotateTime = Mathf.Max(rotateTime, t);
							break;
					}
					lastType = move.type;
				}
			}
			// If any Move or Spiral ran, the depth lasts as long as the shortest move; otherwise
			// it lasts as long as the longest jump or rotate.
			float depthTime = moveSet ? moveTime : rotateTime;

			if (!prewarm && !_skip) {

				// With depthTime 0.6 and an offset of 0.1, this waits 0.2 s, signals are removed,
				// and the next wait lasts 0.3 s.
				yield return new WaitForSeconds(Mathf.Max(0, (depthTime * 0.5f) - delayOffset));

			}
			foreach (Signal s in depth.signalRemove) {
				display.RemoveSignal(s);
			}

			if (!prewarm && !_skip) {
				yield return new WaitForSeconds(depthTime * 0.5f);
			}

			// A new packet takes its angle from this depth's move record, if one exists, before it
			// is created.
			foreach (InformationPacket p in depth.packetCreate) {
				if (depth.packetMoves.ContainsKey(p)) {
					p.angle = depth.packetMoves[p].angle;
				}
				display.CreatePacket(p);
			}

			//complete element display states
			foreach (KeyValuePair<AbstractElement, Hashtable> kvp in depth.elementsTo) {
				kvp.Key.display.UpdateDisplay(kvp.Value, prewarm || _skip);
			}

			i++;
		}


	}



}
