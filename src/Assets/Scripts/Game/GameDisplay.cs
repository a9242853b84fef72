/*
 * Drives the visual side of a GameEngine on the same object: it subscribes to engine events, keeps
 * display objects for signals (keyed by signal id) and packets, and plays each batch of engine
 * update actions back as staged animations. Two background threads prepare and step the outline
 * and signal renderers at about 60 Hz, while LateUpdate renders them on the main thread using
 * camera matrices computed on the main thread. Setup runs in order: Awake wires events and starts
 * the threads, Start finds cameras and builds renderers, then the engine's setup event creates
 * packets, allocates buffers and marks the display ready. Update batches that arrive during
 * playback are queued and played in arrival order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;

public class GameDisplay : MonoBehaviour {
	/// <summary>
	/// Raised at the end of HandleEventSetup, just before _IsSetup becomes true.
	/// </summary>
	public event GameDisplayEvent EventSetup;

	public GameEngine engine { get { return _engine; } }
	public LevelVO level { get { return _engine.level; } }
	/// <summary>
	/// While true, Update skips input and LateUpdate skips highlight stepping; ToggleActive sets it
	/// as the inverse of its argument.
	/// </summary>
	public bool IsLocked { get; set; }

	public Camera cameraGame { get; private set; }
	public Camera cameraGameGUI { get; private set; }
	public Camera cameraGameGUIFront { get; private set; }

	public OutlineRenderer outlinesMain { get; private set; }
	public OutlineRenderer outlinesThreaded { get; private set; }
	public SignalRenderer signals { get; private set; }
	public HighlightRenderer highlights { get; private set; }
	public GameDisplayInput input { get; private set; }
	public GamePrompts prompts { get; private set; }

	public SignalLine signalDrawLine { get; private set; }
	public Transform particleBlockSpark { get; private set; }

	private GameEngine _engine;
	/// <summary>
	/// Signal displays that RemoveSignal has not yet dropped. Cell signals never get an entry, so
	/// lookups for them miss.
	/// </summary>
	private Dictionary<int, SignalDisplay> _signals;
	/// <summary>
	/// Displays still animating; Update drops one once it reports inactive, which can happen while
	/// it is still in _signals.
	/// </summary>
	private List<SignalDisplay> _signalDisplays;
	private Dictionary<InformationPacket, InformationPacketDisplay> _packets;
	private Thread _outlineThread, _signalThread;

	/// <summary>
	/// _updates is the batch being played; _updatesCache is a first-in-first-out queue of batches
	/// that arrived during playback.
	/// </summary>
	private AbstractUpdateAction[] _updates;
	private List<AbstractUpdateAction[]> _updatesCache;
	/// <summary>
	/// Signals lit by ShowSignalLoops, kept so the same set can be unlit later.
	/// </summary>
	private Signal[] _lastLoopResults;
	private DisplayUpdate _displayUpdate;
	/// <summary>
	/// View-projection of the game camera times a uniform scale, and inverse projection then
	/// camera-to-world of the front GUI camera. They are written by SetCameraMatrices on the main
	/// thread and read by both LateUpdate and the outline thread.
	/// </summary>
	private Matrix4x4 _cameraGameVP;
	private Matrix4x4 _cameraFrontI;

	/// <summary>
	/// _InUpdate is true for the whole chain of RoutineEngineUpdated runs. _prewarm becomes true at
	/// setup and stays so until DisablePrewarm; while it is true, new signals play no sound.
	/// </summary>
	private bool _InUpdate, _prewarm;
	/// <summary>
	/// _needsResize records a resolution change that came before setup, so it can be replayed once
	/// setup ends.
	/// </summary>
	private bool _threadsActive, _IsSetup, _needsResize;

	#region Unity
	protected void Awake() {
		_IsSetup = false;
		_needsResize = false;
		_displayUpdate = new DisplayUpdate(6);

		// Get engine
		_engine = GetComponent<GameEngine>();
		_engine.EventSetup += HandleEventSetup;
		_engine.EventEngineUpdated += HandleEventEngineUpdated;
		_engine.EventSignalCreated += HandleEventSignalCreated;
		_engine.EventSignalRemoved += HandleEventSignalRemoved;

		// Create caches
		_signals = new Dictionary<int, SignalDisplay>();
		_signalDisplays = new List<SignalDisplay>();
		_packets = new Dictionary<InformationPacket, InformationPacketDisplay>();
		_updatesCache = new List<AbstractUpdateAction[]>();

		// Create GFX that are pooled
		particleBlockSpark = UtilsGeneric.InstantiateResource("Prefabs/Game/Display/PrefabFXBlockSpark");
		particleBlockSpark.gameObject.SetActive(false);

		// Create threads
		_threadsActive = true;
		// Background threads loop until _threadsActive is cleared. They start before Start builds
		// the renderers, so each loop checks _engine.IsSetup before touching them.
		_outlineThread = new Thread(OutlineThread);
		_outlineThread.IsBackground = true;
		_outlineThread.Name = "IA_Render";
		_outlineThread.Start();
		_signalThread = new Thread(SignalThread);
		_signalThread.IsBackground = true;
		_signalThread.Name = "IA_Render2";
		_signalThread.Start();

		input = new GameDisplayInput();
		prompts = UtilsGeneric.InstantiateResource<GamePrompts>("Prefabs/Game/Tutorials/PrefabGamePrompts");

		// Listen for resolution changes
		ApplicationController.EventResolutionChanged += HandleEventResolutionChanged;
	}

	protected void Start() {
		// Setup game definitions when auto loading
		if(_engine != null && _engine.autoLoad) GameDefs.Setup();

		// Find cameras
		cameraGameGUI = GameObject.FindGameObjectWithTag("GameCameraGUI").camera;
		cameraGameGUIFront = GameObject.FindGameObjectWithTag("GameCameraGUIFront").camera;
		cameraGame = GameObject.FindGameObjectWithTag("GameCamera").camera;
		// Needs all three cameras found above; RoutineResize recomputes the matrices after a
		// resolution change.
		SetCameraMatrices();

		// Create renderers
		signalDrawLine = new SignalLine(this);
		// Two outline renderers share a material and layer. The outline thread prepares both, but
		// it steps only the threaded one; LateUpdate steps only the main one, and it renders both.
		outlinesMain = new OutlineRenderer(cameraGameGUIFront, Resources.Load<Material>("Materials/Game/MaterialOutlines"), GameDefs.kLayerGameGUIFront);
		outlinesThreaded = new OutlineRenderer(cameraGameGUIFront, Resources.Load<Material>("Materials/Game/MaterialOutlines"), GameDefs.kLayerGameGUIFront);
		signals = new SignalRenderer(Resources.Load<Material>("Materials/Game/MaterialSignals"), GameDefs.kLayerGameGUI);
		highlights = new HighlightRenderer(this);
	}

	protected void OnDestroy() {
		if(signalDrawLine != null) signalDrawLine.Destroy();
		highlights.Destroy();
		input.Destroy();

		// Clearing the flag ends both loops after their current sleep; the thread references are
		// then dropped without waiting on them.
		_threadsActive = false;
		ApplicationController.EventResolutionChanged -= HandleEventResolutionChanged;
		try { if(_outlineThread != null) _outlineThread = null; } catch { }
		try { if(_signalThread != null) _signalThread = null; } catch { }
	}

	protected void Update() {
		if(!_engine.IsSetup) return;

		// Animate signals
		for(int i = _signalDisplays.Count - 1; i >= 0; i--) {
			SignalDisplay sd = _signalDisplays[i];
			sd.Step();
			if(!sd.active) _signalDisplays.RemoveAt(i);
		}

		// Check if element solution should be shown
		highlights.enabled = !_engine.IsComplete && !IsLocked && !input.mouseDown && !_InUpdate;

		// Check complete or locked
		if(_engine.IsComplete || IsLocked) return;

		// Update input
		input.Step();
	}

	protected void LateUpdate() {
		outlinesMain.Step(_cameraGameVP, _cameraFrontI);
		outlinesMain.Render();
		outlinesThreaded.Render();
		signals.Render();

		// Highlights are stepped after all renders and not at all while locked.
		if(!IsLocked) highlights.Step();
	}
	#endregion

	#region Public methods
	public void DisablePrewarm() {
		_prewarm = false;
	}

	public void ShowSignalLoops(IReceiver rt, ITransmitter tt, bool active) {
		if(active) {
			// Each signal with a display is lit with a delay of 0.25 s per lit signal before it.
			// For results [A, B without display, C], A starts at 0 and C at 0.25.
			_lastLoopResults = _engine.TestSignalFlow(tt, rt);

			// Light up signals
			for(int i = 0, l = _lastLoopResults.Length, c = 0; i < l; i++) {
				Signal loopSignal = _lastLoopResults[i];
				if(!_signals.ContainsKey(loopSignal.id)) continue;
				
				SignalDisplay signalDisplay = _signals[loopSignal.id];
				signalDisplay.ToggleHighlight(true, c * 0.25f);
				c++;
			}
		} else if(_lastLoopResults != null) {
			// Clear signals
			for(int i = _lastLoopResults.Length - 1, c = 0; i >= 0; i--) {
				Signal loopSignal = _lastLoopResults[i];
				if(!_signals.ContainsKey(loopSignal.id)) continue;
				
				SignalDisplay signalDisplay = _signals[loopSignal.id];
				signalDisplay.ToggleHighlight(false, c * 0.25f);
				c++;
			}
			
			_lastLoopResults = null;
		}
	}
	#endregion

	#region Render thread
	/// <summary>
	/// Non-GUI outlines and cache
	/// </summary>
	private void OutlineThread() {
		// FloorToInt(16.67) gives a 16 ms frame budget.
		int targetTime = Mathf.FloorToInt(1000f / 60f);

		while(_threadsActive) {
			// Start timer
			Stopwatch sw = Stopwatch.StartNew();

			if(_engine.IsSetup) {
				try {
					// Exceptions are swallowed, so one failed pass does not end the loop.
					outlinesMain.Prepare();
					outlinesThreaded.Prepare();
					outlinesThreaded.Step(_cameraGameVP, _cameraFrontI);
				} catch { }
			}

			// End timer
			sw.Stop();

			// Sleep
			int sleepTime = targetTime - (int)sw.ElapsedMilliseconds;
			// The sleep is clamped to at least 5 ms even after an overrun: 14 ms of work gives 2,
			// raised to 5, and 3 ms of work gives 13.
			sleepTime = Mathf.Clamp(sleepTime, 5, targetTime);
			Thread.Sleep(sleepTime);
		}
	}

	/// <summary>
	/// Signals
	/// </summary>
	private void SignalThread() {
		float targetDelta = 1f / 60f;
		int targetTime = Mathf.FloorToInt(targetDelta * 1000);
		float prevStep = 0;

		Stopwatch sw2 = Stopwatch.StartNew();

		while(_threadsActive) {
			// Start timer
			Stopwatch sw = Stopwatch.StartNew();

			// Delta is the wall time since the previous pass, in seconds, clamped to 0..1. With a
			// previous time of 1000 ms and now 1021 ms, delta is 0.021.
			float time = sw2.ElapsedMilliseconds;
			float delta = Mathf.Clamp01((time - prevStep) / 1000f);
			prevStep = time;

			if(_engine.IsSetup) {
				try {
					signals.Step(delta);
				} catch { }
			}

			// End timer
			sw.Stop();

			// Sleep
			int sleepTime = targetTime - (int)sw.ElapsedMilliseconds;
			sleepTime = Mathf.Clamp(sleepTime, 5, targetTime);
			Thread.Sleep(sleepTime);
		}
	}
	#endregion

	#region Event handlers
	private void HandleEventSetup(GameEngine sender, Signal signal) {
		// Setup audio
		if(_engine != null && !_engine.autoLoad) GameAudio.instance.Setup(_engine.autoLoad, _engine.level.worldID == 0);

		// Create all existing packets
		for(int i = 0, l = _engine.packets.Count; i < l; i++) {
			// Packets are created first because the outline buffer sizes below are based on
			// _packets.Count.
			CreatePacket(_engine.packets[i]);
		}

		// Setup element displays
		AbstractElementDisplay[] displays = Object.FindObjectsOfType<AbstractElementDisplay>();
		foreach(AbstractElementDisplay display in displays) {
			display.SetupDisplay(this);
		}

		// Allocate outlines
		outlinesMain.Allocate(_packets.Count * 5 * 6);
		outlinesThreaded.Allocate(_packets.Count * 3 * 9);
		outlinesMain.Build();
		outlinesThreaded.Build();

		// Build signals
		signals.Build(80, this);

		// Activate display caches
		highlights.enabled = true;

		// Build particle system pools
		signalDrawLine.particlesDrag.Setup(this);

		// Setup input
		input.Setup(this, _engine);

		// Setup tutorial
		prompts.Setup(this);

		_prewarm = true;

		// Dispatch
		if(EventSetup != null) EventSetup(this);
		_IsSetup = true;

		// Replays a resolution change that arrived before setup finished.
		if(_needsResize) HandleEventResolutionChanged(null);
	}

	private void HandleEventEngineUpdated(GameEngine sender, AbstractUpdateAction[] updates, bool IsRemove) {
		highlights.enabled = !_engine.IsComplete;
		// When idle, playback starts at once. Otherwise the batch is queued and picked up when the
		// running playback ends.
		if(!_InUpdate) {
			_updates = updates;
			StartCoroutine(RoutineEngineUpdated());
		}
		else _updatesCache.Add(updates);
	}

	private void HandleEventSignalCreated(GameEngine sender, Signal signal) {
		CreateSignal(signal);
	}

	private void HandleEventSignalRemoved(GameEngine sender, Signal signal) {
		// The display is only deactivated here; its _signals entry stays until RemoveSignal.
		if(_signals.ContainsKey(signal.id)) _signals[signal.id].Deactivate();
	}

	/// <summary>
	/// Turns the batch into depth-grouped DisplayUpdate steps, runs them, then either chains the
	/// next queued batch or clears _InUpdate and, if the level is complete, dispatches completion.
	/// </summary>
	private IEnumerator RoutineEngineUpdated() {
		// Set in update
		_InUpdate = true;
		_displayUpdate.Reset();

		// Parse all updates into display update steps
		for(int i = 0, l = _updates.Length; i < l; i++) {
			AbstractUpdateAction current = _updates[i];
			AbstractUpdateAction next = (i + 1 < l) ? _updates[i + 1] : null;

			if(current is SignalUpdateAction) {
				// Get signal update
				SignalUpdateAction signalUpdate = current as SignalUpdateAction;
				Signal s = signalUpdate.signal;
				// On removal, the ends and their property tables swap, so the animation runs from
				// the signal's target back toward its source.
				AbstractElement sto = (signalUpdate.remove) ? s.from as AbstractElement : s.to as AbstractElement;
				AbstractElement sfrom = (signalUpdate.remove) ? s.to as AbstractElement : s.from as AbstractElement;
				Hashtable toProps = (signalUpdate.remove) ? signalUpdate.fromProps : signalUpdate.toProps;
				Hashtable fromProps = (signalUpdate.remove) ? signalUpdate.toProps : signalUpdate.fromProps;
				Dictionary<InformationPacket, float> angles = signalUpdate.angles;
				Dictionary<InformationPacket, float> fromAngles = signalUpdate.fromAngles;
				InformationPacket[] signalPackets = signalUpdate.packets;

				// Add packet moves
				for(int j = 0, l2 = signalPackets.Length; j < l2; j++) {
					InformationPacket p = signalPackets[j];
					// Carried packets move along the signal, spiralling for cell signals. The
					// angle comes from the update's angles when present, else from the packet's
					// current angle.
					_displayUpdate.AddPacketMove(p, s, angles.ContainsKey(p) ? angles[p] : p.angle, (s.type == SignalType.Cell) ? DisplayUpdate.MoveType.Spiral : DisplayUpdate.MoveType.Move, sfrom, sto, 0.0f, signalUpdate.remove);
				}
				
				// Add packet rotations
				foreach(KeyValuePair<InformationPacket, float> kvp in angles) {
					// Packets with a new angle that the signal does not carry rotate in place
					// instead of moving.
					if(System.Array.IndexOf(signalPackets, kvp.Key) == -1) _displayUpdate.AddPacketMove(kvp.Key, s, kvp.Value, DisplayUpdate.MoveType.Rotate, sfrom, sto, 0.0f, false);
				}
				
				// Add opposite packet rotations
				if(fromAngles != null && s.type != SignalType.Cell) {
					foreach(KeyValuePair<InformationPacket, float> kvp in fromAngles) {
						if(System.Array.IndexOf(signalPackets, kvp.Key) == -1) _displayUpdate.AddPacketMove(kvp.Key, s, kvp.Value, DisplayUpdate.MoveType.Rotate, sfrom, sto, 0.2f, false);
					}
				}

				// Add element update
				_displayUpdate.AddElement(sto, toProps, true);

				// Add opposite element update
				_displayUpdate.AddElement(sfrom, fromProps, false);

				// Check for signal existance
				if(_signals.ContainsKey(s.id)) _displayUpdate.AddSignalUpdate(s, signalUpdate.signalAmount);
			} else if(current is PacketUpdateAction) {
				// Get packet update
				PacketUpdateAction packetUpdate = current as PacketUpdateAction;

				// Add packet updates
				if(packetUpdate.remove == true) _displayUpdate.AddPacketRemove(packetUpdate.packet);
				else _displayUpdate.AddPacketCreate(packetUpdate.packet);
			} else if(current is SignalRemoveAction) {
				// Get signal removal
				SignalRemoveAction signalRemove = current as SignalRemoveAction;

				// Add signal remove
				_displayUpdate.AddSignalRemove(signalRemove.signal);
			}

			// Check for next depth (if current does not overlap with last and next on either side)
			if(next == null || current.depth < next.depth || current.depth2 > next.depth2) _displayUpdate.NextDepth();
		}

		// Apply
		yield return StartCoroutine(_displayUpdate.Run(this, _prewarm, level.worldID));

		// Run any updates stored in cache
		if(_updatesCache.Count > 0) {
			// Update
			_updates = _updatesCache[0];
			_updatesCache.RemoveAt(0);
			// The chained run takes over and this one ends, so _InUpdate stays true across queued
			// batches.
			StartCoroutine(RoutineEngineUpdated());
		} else {
			// Clear
			_InUpdate = false;

			// Check for complete
			if(_engine.IsComplete) {
				// Completion is dispatched one second after the last queued batch finishes, and
				// only when the engine reports complete.
				yield return new WaitForSeconds(1.0f);
				_engine.DispatchComplete();
			}
		}
	}
	#endregion

	#region Update processing
	public void ToggleActive(bool active) {
		IsLocked = !active;
	}

	public void CreateSignal(Signal signal) {
		// Cell signals get no display, so GetSignalDisplay returns null for them.
		if(signal.type == SignalType.Cell) return;

		SignalDisplay display = new SignalDisplay(this, signal, _prewarm);
		// Dictionary.Add throws if a display already exists for this id.
		_signals.Add(signal.id, display);
		_signalDisplays.Add(display);

		// Play sound
		if(!_prewarm) GameAudio.instance.PlaySignalFlow(signal.group, _engine.level.worldID, 0.2f);
	}

	public void CreatePacket(InformationPacket packet) {
		// A packet that already has a display is ignored.
		if(!_packets.ContainsKey(packet)) {
			InformationPacketDisplay display = UtilsGeneric.InstantiateResource<InformationPacketDisplay>("Prefabs/Game/Display/PrefabInformationPacket");
			_packets.Add(packet, display);
			display.Setup(packet, _engine, this);
		}
	}

	public void RemoveSignal(Signal signal) {
		if(_signals.ContainsKey(signal.id)) {
			// The entry leaves _signals here, but the display may remain in _signalDisplays until
			// its Step reports it inactive.
			_signals[signal.id].Remove(_prewarm);
			_signals.Remove(signal.id);
		}
	}

	public void RemovePacket(InformationPacket packet) {
		if(_packets.ContainsKey(packet)) {
			InformationPacketDisplay display = _packets[packet];
			display.Remove(_prewarm);
			_packets.Remove(packet);
		}
	}
	#endregion

	#region Positioning
	public SignalDisplay GetSignalDisplay(Signal s) {
		return (_signals.ContainsKey(s.id)) ? _signals[s.id] : null;
	}

	public InformationPacketDisplay GetPacketDisplay(InformationPacket packet) {
		return (_packets.ContainsKey(packet)) ? _packets[packet] : null;
	}

	public Vector3 GetGamePosition(Vector3 guiPosition) {
		// Converts between cameras through screen space, so the result depends on both cameras'
		// current placement.
		Vector3 screenPosition = cameraGameGUI.WorldToScreenPoint(guiPosition);
		return cameraGame.ScreenToWorldPoint(screenPosition);
	}

	public Vector3 GetGUIPosition(Vector3 gamePosition, bool front = false) {
		Vector3 screenPosition = cameraGame.WorldToScreenPoint(gamePosition);
		return (front) ? cameraGameGUIFront.ScreenToWorldPoint(screenPosition) : cameraGameGUI.ScreenToWorldPoint(screenPosition);
	}

	public Vector3 GetGUIPosition(Vector3 gamePosition, Matrix4x4 localToWorld) {
		// Uses only the cached matrices and makes no Camera calls; the result reflects the last
		// SetCameraMatrices call.
		Matrix4x4 m = _cameraGameVP * localToWorld;
		return _cameraFrontI * (Vector4)m.MultiplyPoint(gamePosition);
	}

	public float GetGameLength(float pixelLength) {
		// The pixel length is scaled by ApplicationController.scale, applied as an offset from the
		// screen centre, and projected at the game camera's distance; the world x of that point is
		// returned.
		pixelLength *= ApplicationController.scale;
		float screenCenterX = Screen.width * 0.5f;
		float screenCenterY = Screen.height * 0.5f;
		return cameraGame.ScreenToWorldPoint(new Vector3(screenCenterX + pixelLength, screenCenterY, -cameraGame.transform.position.z)).x;
	}

	public float GetGUILength(float gameLength, bool front = false) {
		Vector3 screenPosition = cameraGame.WorldToScreenPoint(new Vector3(gameLength, 0, 0));
		return (front) ? cameraGameGUIFront.ScreenToWorldPoint(screenPosition).x : cameraGameGUI.ScreenToWorldPoint(screenPosition).x;
	}

	public float GetGUIPixelLength(float pixelLength) {
		pixelLength *= ApplicationController.scale;
		float screenCenterX = Screen.width * 0.5f;
		float screenCenterY = Screen.height * 0.5f;
		// The GUI camera is sampled at screen depth 0, unlike GetGameLength.
		return cameraGameGUI.ScreenToWorldPoint(new Vector3(screenCenterX + pixelLength, screenCenterY, 0)).x;
	}

	public bool RayTestElement(Vector3 start, Vector3 end, AbstractElement element, ref Vector3 hitPoint, bool receiving = false) {
		// Get the element's collider
		IElementCollider cd = element.GetComponent<AbstractElementDisplay>().elementCollider;
		// An element without a collider reports no hit, with hitPoint set to end.
		if(cd == null) {
			hitPoint = end;
			return false;
		}
		hitPoint = end;
		if(cd != null && cd.HitTestLine(start, end, ref hitPoint, receiving)) return true;

		return false;
	}
	#endregion

	#region Display
	private void SetCameraMatrices() {
		// The uniform scale is folded into the game view-projection, so the matrix path in
		// GetGUIPosition includes ApplicationController.scale.
		Matrix4x4 scale = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one * ApplicationController.scale);
		_cameraGameVP = cameraGame.projectionMatrix * cameraGame.worldToCameraMatrix * scale;
		_cameraFrontI = cameraGameGUIFront.cameraToWorldMatrix * cameraGameGUIFront.projectionMatrix.inverse;
	}

	private void HandleEventResolutionChanged(ApplicationController sender) {
		// Resizing before setup
		if(!_IsSetup) {
			_needsResize = true;
			return;
		}

		// Wait to catch position and size changed notifications
		StopCoroutine("RoutineResize");
		StartCoroutine("RoutineResize");
	}

	private IEnumerator RoutineResize() {
		// Wait for a few frames if dual overlay
		if(Object.FindObjectOfType<ViewController>().showingOverlays.Length > 1) {
			yield return null;
			yield return null;
			yield return null;
			yield return null;
		}

		// Update element positions
		for(int i = 0, l = _engine.elements.Count; i < l; i++) {
			AbstractElement e = _engine.elements[i];
			AbstractElementDisplay d = e.GetComponent<AbstractElementDisplay>();
			if(d != null) d.UpdatePosition(true);
		}

		// Update signal widths
		signals.UpdateSizes(this);

		// Update element highlights
		highlights.Resize();

		// Update camera matrices
		SetCameraMatrices();

		// Clear resize flag
		_needsResize = false;
	}
	#endregion
}
