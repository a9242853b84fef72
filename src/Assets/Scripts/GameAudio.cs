/*
 * Plays the game's interface sound effects and keeps one shared "timbre index" that sets the pitch
 * of most sounds. Clips for the current world load in a coroutine spread over several frames and
 * are released together by UnloadAssets. Setup must run after loading; IsSetup gates most playback
 * and is false in the level editor. When Setup marks the intro, the connection, fill, flow and
 * receptive sounds go to IntroAudio instead. Looping sounds (drag, receptive, blocked) each keep
 * one AudioSource, which is created on the first Play call and released by the matching Stop call.
 */
using System;
using UnityEngine;

public class GameAudio : MonoBehaviour
{
	public float fillSpacing = 0.1f;
	public Vector2 dragPitchRange = new Vector2(0.5f, 2f);
	public Vector2 dragPitchDistance = new Vector2(10f, 600f);
	public float receptiveFallOff = 50f;
	public float receptiveFallOffSpeed = 4f;
	public float fillDelay = 0f;

	/// <summary>
	/// Number of timbre clips: 12 numbered sounds, each with an "a" and a "b" variant.
	/// </summary>
	public const int kTimbresLength = 24;
	public const string kComponents = "Audio/Events/Components/";
	public const string kFills = "Audio/Events/Fills/";
	public const string kSignalDrag = "Audio/Loops/Signal Drag/";
	public const string kSignalReceptive = "Audio/Loops/Receptive/";
	public const string kSignalFlows = "Audio/Events/SignalFlows/";

	/// <summary>
	/// Set in Awake, so a component placed in the scene becomes the instance without the lazy
	/// getter creating one.
	/// </summary>
	private static GameAudio _instance;

	public AudioClip[] taps;
	public AudioClip[] pulses;
	private int _pulseIndex;
	private int _fillIndex;
	private int _timbreIndex;
	private int _flowIndex;
	private bool _isReceptive;
	private float _lastFillTime;
	private float _lastSwapperTime;
	private float _lastFillCompleteTime;
	private float _lastSignalFlowTime;
	private float _lastSignalRemoveTime;

	/// <summary>
	/// Element from the previous PlayConnectionTimbre call, used to tell a new connection from a
	/// repeat on the same element.
	/// </summary>
	private IElement _lastTrigger;

	/// <summary>
	/// One pitch multiplier for each pair of timbre slots; GetPitch chooses the entry from the
	/// current timbre index.
	/// </summary>
	public static float[] kPitchZones = new float[12] { 1f, 1.333f, 0.8885f, 1.2f, 0.8f, 1.066f, 1.4f, 0.9375f, 1.25f, 0.83f, 1.125f, 0.75f };
	
	/// <summary>
	/// Creates a new GameObject with this component on first access if none exists yet.
	/// </summary>
	public static GameAudio instance 
	{ 
		get 
		{
			if (_instance == null) 
			{
				_instance = new GameObject("GameAudio").AddComponent<GameAudio>();
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// Returns the current instance without creating one, so callers get null when none exists.
	/// </summary>
	public static GameAudio safeInstance 
	{ 
		get 
		{ 
			return _instance; 
		} 
	}

	public bool IsSetup { get; private set; }

	public int timbreIndex { get { return _timbreIndex; } }

	/// <summary>
	/// Stored in pairs: slot 2i holds the "a" clip of sound i+1 and slot 2i+1 holds its "b" clip.
	/// </summary>
	private AudioClip[] _timbres;
	private AudioClip[] _signalFlows;

	private AudioClip _fillComplete;
	private AudioClip[] _fills;

	private AudioClip _signalDragCable;
	private AudioClip _signalDragFibre;
	private AudioClip _signalDragWave;

	private AudioClip _receptiveLoop;
	private AudioClip _nonReceptiveLoop;

	private AudioClip _broadcast;
	private AudioClip _baseStation;
	private AudioClip _repeater;
	private AudioClip _swapper1;
	private AudioClip _swapper2;

	private AudioClip _negative;
	private AudioClip _negativeLoop;

	private int _advancedWorldID;

	private bool _isIntro;

	protected void Awake()
	{
		// Starts at -1, so the first PlayTimbre moves it to (-1 + 2) % 24 = 1.
		_timbreIndex = -1;
		_fillIndex = 0;
		_flowIndex = 0;
		_pulseIndex = 0;

		_instance = this;

		this.IsSetup = false;
	}

	/// <summary>
	/// Intro mode loads only the cable drag clip, right away; otherwise the full set for the world
	/// loads in a coroutine.
	/// </summary>
	public void LoadAssets(int worldID, bool intro = false)
	{
		// The cable drag clip acts as the "already loaded" marker, because both loading paths set
		// it.
		if (_signalDragCable != null)
		{
			return;
		}

		if (intro)
		{
			_signalDragCable = Resources.Load<AudioClip> (kSignalDrag + "signal-cable");
		}
		else
		{
			// The int overload of Range excludes its upper bound, so this picks a world from 1 to
			// 6; the three path lookups use it whenever worldID is 7.
			_advancedWorldID = UnityEngine.Random.Range (1, 7);
			StartCoroutine ("RoutineLoadAssets", worldID);
		}
	}

	/// <summary>
	/// Each yield return null waits one frame, which spreads the Resources.Load calls over several
	/// frames instead of loading everything at once.
	/// </summary>
	private System.Collections.IEnumerator RoutineLoadAssets(int worldID)
	{
		_broadcast = Resources.Load<AudioClip> (kComponents + "broadcast-bloom");
		_baseStation = Resources.Load<AudioClip> (kComponents + "base-station");
		_repeater = Resources.Load<AudioClip> (kComponents + "repeater");
		_swapper1 = Resources.Load<AudioClip> (kComponents + "swapper-orange-to-white");
		_swapper2 = Resources.Load<AudioClip> (kComponents + "swapper-white-to-orange");
		
		_negative = Resources.Load<AudioClip> ("Audio/Events/negative-NONO");
		_negativeLoop = Resources.Load<AudioClip> ("Audio/Loops/negative-loop");
		
		yield return null;
		
		_signalDragCable = Resources.Load<AudioClip> (kSignalDrag + "signal-cable");
		_signalDragFibre = Resources.Load<AudioClip> (kSignalDrag + "signal-optic");
		_signalDragWave = Resources.Load<AudioClip> (kSignalDrag + "signal-radio");

		_fills = new AudioClip[3];
		_fillComplete = Resources.Load<AudioClip> (kFills + "fill-complete");
		_fills [0] = Resources.Load<AudioClip> (kFills + "fill-incomplete-1");
		_fills [1] = Resources.Load<AudioClip> (kFills + "fill-incomplete-2");
		_fills [2] = Resources.Load<AudioClip> (kFills + "fill-incomplete-3");

		yield return null;

		_signalFlows = new AudioClip[4];
		string flowResource = GetFlowsForWorld (worldID);
		_signalFlows [0] = Resources.Load<AudioClip> (flowResource + "1");
		_signalFlows [1] = Resources.Load<AudioClip> (flowResource + "2");
		_signalFlows [2] = Resources.Load<AudioClip> (flowResource + "3");
		_signalFlows [3] = Resources.Load<AudioClip> (flowResource + "4");

		_nonReceptiveLoop = Resources.Load<AudioClip> (kSignalReceptive + "non-receptive-loop");
		_receptiveLoop = Resources.Load<AudioClip> (GetReceptiveLoopForWorld (worldID));

		yield return null;

		_timbres = new AudioClip[kTimbresLength];
		string timbreResource = GetTimbresForWorld (worldID);
		// Loads the 12 numbered sounds; ci goes up by two per step, so sound 3 fills slots 4 ("a")
		// and 5 ("b").
		for (int i = 0, l = 12, ci = 0; i < l; i++, ci += 2) 
		{
			_timbres [ci] = Resources.Load<AudioClip> (timbreResource + (i + 1) + "a");
			_timbres [ci + 1] = Resources.Load<AudioClip> (timbreResource + (i + 1) + "b");
			// Waits one frame after the first six pairs, so the timbres load over two frames.
			if (i == 5) 
			{
				yield return null;
			}
		}
	}

	public void UnloadAssets(bool intro = false)
	{
		// Stops a load that is still running, so it cannot go on filling fields after they are
		// cleared below.
		StopCoroutine ("RoutineLoadAssets");

		// Nothing was loaded, or everything was already unloaded.
		if (_signalDragCable == null)
		{
			return;
		}

		if (intro)
		{
			Resources.UnloadAsset (_signalDragCable);
			_signalDragCable = null;
		}
		else
		{
			Resources.UnloadAsset (_broadcast);
			Resources.UnloadAsset (_baseStation);
			Resources.UnloadAsset (_repeater);
			Resources.UnloadAsset (_swapper1);
			Resources.UnloadAsset (_swapper2);
			Resources.UnloadAsset (_negative);
			Resources.UnloadAsset (_negativeLoop);
			Resources.UnloadAsset (_signalDragCable);
			Resources.UnloadAsset (_signalDragFibre);
			Resources.UnloadAsset (_signalDragWave);
			Resources.UnloadAsset (_fillComplete);
			Resources.UnloadAsset (_fills [0]);
			Resources.UnloadAsset (_fills [1]);
			Resources.UnloadAsset (_fills [2]);
			if (_signalFlows != null)
			{
				Resources.UnloadAsset (_signalFlows [0]);
				Resources.UnloadAsset (_signalFlows [1]);
				Resources.UnloadAsset (_signalFlows [2]);
				Resources.UnloadAsset (_signalFlows [3]);
			}
			Resources.UnloadAsset (_nonReceptiveLoop);
			Resources.UnloadAsset (_receptiveLoop);
			for (int i = 0, l = _timbres != null ? _timbres.Length : 0; i < l; i++) 
			{
				Resources.UnloadAsset (_timbres [i]);
			}

			_broadcast = null;
			_baseStation = null;
			_repeater = null;
			_swapper1 = null;
			_swapper2 = null;
			_negative = null;
			_negativeLoop = null;
			_signalDragCable = null;
			_signalDragFibre = null;
			_signalDragWave = null;
			_fillComplete = null;
			_fills = null;
			_signalFlows = null;
			_timbres = null;
			_nonReceptiveLoop = null;
			_receptiveLoop = null;
		}
	}

	public void SetTimbreIndex(int index)
	{
		// Rounds odd values down to the even "a" slot of the same pair, e.g. 5 becomes 4.
		_timbreIndex = index % 2 == 1 ? index - 1 : index;
	}

	public void Setup(bool isLevelEditor = false, bool isIntro = false)
	{
		_pulseIndex = 0;
		_isIntro = isIntro;
		// The level editor leaves IsSetup false, which silences every method that checks it.
		this.IsSetup = !isLevelEditor;
	}

	public void PlayNegative()
	{
		AudioController.PlayGUISound(_negative);
	}
	
	/// <summary>
	/// Plays the pulse clips in turn at the pitch of the current timbre pair.
	/// </summary>
	public void PlayPulse()
	{
		if (pulses == null || pulses.Length == 0) 
		{
			return;
		}

		AudioSource source = AudioController.PlayGUISound(
			pulses[_pulseIndex]
		);

		// Wraps around, so with 3 pulses the clips play 0, 1, 2, 0, ...
		_pulseIndex = (_pulseIndex + 1) % pulses.Length;

		if (source != null) 
		{
			source.pitch = GetPitch();
		}
	}

	/// <summary>
	/// Plays the press tap now and the release tap 0.1 seconds later.
	/// </summary>
	public void PlayDoubleTap()
	{
		PlayTap (false);
		PlayTap (true, 0.1f);
	}

	public void PlayTap(bool release, float delay = 0)
	{
		// In game, the even timbre index chooses the tap; in menus, the harmonic index times two
		// does. Release adds one to get the odd partner clip.
		int tapIndex = MenuAudio.instance.IsInGame ? timbreIndex : MenuAudio.harmonicIndex * 2;
		if (release)
		{
			tapIndex += 1;
		}

		AudioClip tapClip = taps [tapIndex % taps.Length];
		AudioController.PlayGUISound(tapClip, delay);
	}

	/// <summary>
	/// Plays the timbre for making (complete false) or finishing (complete true) a connection, and
	/// updates the game loop pitch.
	/// </summary>
	public void PlayConnectionTimbre(IElement trigger, bool complete)
	{
		if (_isIntro)
		{
			if (complete)
				IntroAudio.instance.PlayRelease ();
			else
				IntroAudio.instance.PlayClick ();
			return;
		}

		if (!IsSetup || _timbres.Length == 0)
			return;

		MenuAudio.instance.GameInteraction();

		// Starting on a new or null element moves the index down one pair. It wraps from below 0
		// to 22, the last "a" slot; for example 0 becomes 22.
		if (_lastTrigger != trigger || trigger == null) 
		{
			if (!complete) {
				_timbreIndex -= 2;
				if (_timbreIndex < 0) {
					_timbreIndex = 22;
				}
			}
		}

		// Complete plays the "a" clip at the index. Otherwise the "b" clip one slot up plays,
		// wrapping at 24, so index 22 plays slot 23.
		int index = complete ? _timbreIndex : (_timbreIndex + 1) % kTimbresLength;

		AudioClip timbreClip = _timbres [index];
		AudioController.PlayGUISound (timbreClip);

		UpdateGameLoop(complete ? _timbreIndex - 2 : _timbreIndex);

		_lastTrigger = trigger;
	}

	/// <summary>
	/// Plays the current pair's clip, "b" if isB, at the given volume, and then steps the index
	/// down one pair.
	/// </summary>
	public void PlayButtonTimbre(float volume = 1, bool isB = false)
	{
		if (_timbres.Length == 0)
		{
			return;
		}

		int index = isB ? _timbreIndex + 1 : _timbreIndex;
		AudioClip timbreClip = _timbres [index % _timbres.Length];
		AudioSource source = AudioController.PlayGUISound (timbreClip);

		if (source != null) 
		{
			source.volume = volume;
		}

		// Adding the length first keeps the result from going negative: 0 becomes (0 - 2 + 24) %
		// 24 = 22.
		_timbreIndex = (_timbreIndex - 2 + _timbres.Length) % _timbres.Length;
	}

	/// <summary>
	/// Steps the index up one pair before playing, so a run of calls climbs through the timbres,
	/// wrapping from 22 to 0.
	/// </summary>
	public void PlayTimbre(bool isB = false, bool reverse = false, float timeOffset = 0)
	{
		if (_timbres == null || _timbres.Length == 0) {
			return;
		}

		_timbreIndex = (_timbreIndex + 2) % _timbres.Length;

		int index = isB ? _timbreIndex + 1 : _timbreIndex;
		AudioClip timbreClip = _timbres [index];
		AudioSource source = AudioController.PlayGUISound (timbreClip);

		// PlayGUISound has already started the source, so it is stopped, moved and restarted. A
		// pitch of -1 plays it backwards, from the offset or the last sample towards the start.
		if (reverse && source != null) 
		{
			source.Stop ();
			if (timeOffset > 0) {
				source.time = timeOffset;
			} else {
				source.timeSamples = source.clip.samples - 1;
			}
			source.pitch = -1;
			source.Play ();

			UpdateGameLoop (_timbreIndex);
		}
	}

	/// <summary>
	/// Always plays a reversed timbre first. The reversed flow clip after it is limited to once
	/// every 0.4 seconds.
	/// </summary>
	public void PlaySignalRemove(int worldID)
	{
		PlayTimbre (false, true, 0.8f);

		if (!IsSetup || _signalFlows == null || _signalFlows.Length == 0 || Time.time - _lastSignalRemoveTime < 0.4f) 
		{
			return;
		}

		AudioClip signal = _signalFlows [_flowIndex % _signalFlows.Length];
		AudioSource source = AudioController.PlayGUISound (signal);
		// Shares _flowIndex with PlaySignalFlow, so both step through the same four flow clips in
		// turn.
		_flowIndex++;

		if (source != null) 
		{
			source.Stop ();
			source.time = 0.6f;
			source.pitch = -1f;
			source.Play ();
		}

		MenuAudio.instance.GameInteraction ();

		_lastSignalRemoveTime = Time.time;
	}

	/// <summary>
	/// Sets the pitch of the menu's game loop source from the current timbre index.
	/// </summary>
	private void UpdateGameLoop(int ti)
	{
		AudioSource source = MenuAudio.instance.sourceGame;
		if (source != null) 
		{
			source.pitch = GetPitch();
		}
	}

	/// <summary>
	/// A fill that reaches its target plays the complete clip. Any other fill plays the next of the
	/// three incomplete clips. Each kind plays at most once every 0.2 seconds.
	/// </summary>
	public void PlayFillUp(int startAmount, int endAmount, int targetAmount)
	{
		if (_isIntro)
		{
			IntroAudio.instance.PlayFill ();
			return;
		}

		if (!IsSetup || _fills.Length == 0)
			return;

		if (endAmount == targetAmount)
		{
			// Complete
			if (Time.time - _lastFillCompleteTime > 0.2f) {
				AudioSource source = AudioController.PlayGUISound (_fillComplete);
				if (source != null) {
					source.pitch = GetPitch();
				}
				_lastFillCompleteTime = Time.time;
			}
		} 
		else 
		{
			// _fillIndex advances only when a clip plays, so calls skipped by the time limit do
			// not skip clips.
			int fi = _fillIndex % _fills.Length;
			if (Time.time - _lastFillTime > 0.2f) {
				AudioSource source = AudioController.PlayGUISound (_fills [fi]);
				if (source != null) {
					source.pitch = GetPitch();
				}
				_lastFillTime = Time.time;
				_fillIndex++;
			}
		}
	}

	public void PlaySignalFlow(ElementGroup group, int worldID, float delay = 0)
	{
		if (_isIntro)
		{
			IntroAudio.instance.PlayFlow ();
			return;
		}

		// Limits flow sounds to one per second; calls inside that window make no sound.
		if (!IsSetup || _signalFlows == null || _signalFlows.Length == 0 || Time.time - _lastSignalFlowTime < 1f)
			return;

		AudioClip clip = _signalFlows [_flowIndex % _signalFlows.Length];
		AudioController.PlayGUISound(clip, delay);
		_flowIndex++;

		_lastSignalFlowTime = Time.time;
	}

	/// <summary>
	/// Keeps one looping drag source for as long as the drag lasts, and bends its pitch with the
	/// drag distance.
	/// </summary>
	public void PlaySignalDrag(ElementGroup group, float distance)
	{
		AudioClip clip = GetSignalDragForGroup(group);
		if (!IsSetup || clip == null || !AudioController.IsFXEnabled)
			return;

		// The clip is chosen only when the source is created, so changing group during a drag
		// keeps the first clip until StopSignalDrag.
		if (_sourceSignalDrag == null) 
		{
			_sourceSignalDrag = AudioController.GetGUISource ();
			_sourceSignalDrag.loop = true;
			_sourceSignalDrag.clip = clip;
			_sourceSignalDrag.Play ();
		}
		
		// t is clamped to 0..1, so the pitch stays between 0.5 and 2 with the default range; t =
		// 0.5 gives 1.25.
		float t = Mathf.Clamp01 (UtilsMath.GetScalarBetween (distance, dragPitchDistance.x, dragPitchDistance.y));
		_sourceSignalDrag.pitch = Mathf.Lerp (dragPitchRange.x, dragPitchRange.y, t);

		MenuAudio.instance.GameInteraction ();
	}

	public void StopSignalDrag()
	{
		if (_sourceSignalDrag != null) 
		{
			_sourceSignalDrag.Stop();
			_sourceSignalDrag = null;
		}
	}

	/// <summary>
	/// Meant to be called every frame. The receptive or non-receptive loop starts within radius +
	/// receptiveFallOff, fades toward a volume set by the distance, and stops once it is almost
	/// silent.
	/// </summary>
	public void PlayReceptive(float distance, float radius, float timeDelta, bool isReceptive, int worldID)
	{
		if (_isIntro)
		{
			if (distance <= radius + receptiveFallOff && _sourceReceptive == null)
			{
				_sourceReceptive = IntroAudio.instance.PlayReceptive ();
			}
			return;
		}

		if (!IsSetup || !AudioController.IsFXEnabled)
			return;

		// Start playing
		if (distance <= radius + receptiveFallOff && _sourceReceptive == null)
		{
			// Starts at volume 0, so the loop fades in through the smoothing below rather than
			// starting at full volume.
			_sourceReceptive = AudioController.GetGUISource ();
			_sourceReceptive.loop = true;
			_sourceReceptive.clip = isReceptive ? _receptiveLoop : _nonReceptiveLoop;
			_sourceReceptive.volume = 0f;
			_sourceReceptive.Play();
			_isReceptive = isReceptive;
		}
		
		// Update clip
		if (_sourceReceptive != null)
		{
			// Switching between receptive and non-receptive changes the clip on the same source
			// and restarts it.
			if (isReceptive != _isReceptive)
			{
				_sourceReceptive.clip = isReceptive ? _receptiveLoop : _nonReceptiveLoop;
				_sourceReceptive.Play();
				_isReceptive = isReceptive;
			}

			float targetVolume = Mathf.Clamp01 (UtilsMath.GetScalarBetween(distance, radius + receptiveFallOff, radius));
			// Moves part of the way toward the target each call: with timeDelta 0.02 and speed 4,
			// it covers 8% of the gap.
			_sourceReceptive.volume = Mathf.Lerp (_sourceReceptive.volume, targetVolume, timeDelta * receptiveFallOffSpeed);
			
			// Stop playing
			if (_sourceReceptive.volume < 0.01f)
			{
				// Releases the source once the volume drops below 0.01; the next call within range
				// creates a new one.
				StopReceptive();
			}
		}
	}

	public void StopReceptive()
	{
		if (_sourceReceptive != null)
		{
			_sourceReceptive.Stop();
			_sourceReceptive = null;
		}
	}

	private AudioSource _sourceSignalDrag;
	private AudioSource _sourceReceptive;
	private AudioSource _sourceSignalBlocked;

	/// <summary>
	/// Starts the blocked loop at half volume; later calls do nothing until StopSignalBlocked
	/// clears the source.
	/// </summary>
	public void PlaySignalBlocked()
	{
		if (!IsSetup || _negativeLoop == null || !AudioController.IsFXEnabled)
			return;

		if (_sourceSignalBlocked == null) 
		{
			_sourceSignalBlocked = AudioController.GetGUISource ();
			_sourceSignalBlocked.loop = true;
			_sourceSignalBlocked.volume = 0.5f;
			_sourceSignalBlocked.clip = _negativeLoop;
			_sourceSignalBlocked.Play ();
		}
	}

	public void StopSignalBlocked()
	{
		if (_sourceSignalBlocked != null) 
		{
			_sourceSignalBlocked.Stop();
			_sourceSignalBlocked = null;
		}
	}

	public void PlayBroadcast()
	{
		if (!IsSetup || _broadcast == null)
			return;

		AudioController.PlayGUISound (_broadcast);
	}

	public void PlayBasestation(bool reversed)
	{
		if (!IsSetup || _baseStation == null)
			return;

		AudioSource source = AudioController.PlayGUISound (_baseStation);

		// Reversed plays backwards from 0.7 seconds into the clip, restarting the source that
		// PlayGUISound already started.
		if (source != null && reversed) 
		{
			source.Stop ();
			source.time = 0.7f;
			source.pitch = -1f;
			source.Play ();
		}
	}

	public void PlayRepeater(bool reversed)
	{
		if (!IsSetup || _repeater == null)
			return;

		AudioSource source = AudioController.PlayGUISound (_repeater);

		if (source != null && reversed) 
		{
			source.Stop ();
			source.time = 0.6f;
			source.pitch = -1f;
			source.Play ();
		}
	}

	/// <summary>
	/// mode1 chooses the orange-to-white clip and otherwise the white-to-orange clip. Calls closer
	/// together than 0.1 seconds are ignored.
	/// </summary>
	public void PlaySwapper(bool mode1)
	{
		if (!IsSetup || _swapper1 == null || _swapper2 == null || Time.time - _lastSwapperTime < 0.1f)
			return;
		
		AudioController.PlayGUISound (mode1 ? _swapper1 : _swapper2);

		_lastSwapperTime = Time.time;
	}

	public float GetPitch()
	{
		// Integer division gives the pair number: index 10 gives pair 5, and pitch 1.066. The
		// clamp maps negative results, such as from -1, to the first zone.
		int index = Mathf.FloorToInt (_timbreIndex % kTimbresLength / 2);
		return kPitchZones [Mathf.Clamp (index, 0, kPitchZones.Length - 1)];
	}

	private string GetTimbresForWorld(int worldID)
	{
		// World 7 uses the randomly chosen world from LoadAssets, so the timbre, flow and
		// receptive paths all match the same world.
		if (worldID == 7)
		{
			worldID = _advancedWorldID;
		}
		switch(worldID)
		{
			case 0: return "Audio/Timbre/Telegraph/timbreE_";
			case 1: return "Audio/Timbre/Telegraph/timbreE_";
			case 2: return "Audio/Timbre/Telephone/timbreD_";
			case 3: return "Audio/Timbre/Computer/timbreC_";
			case 4: return "Audio/Timbre/Broadcast/timbreB_";
			case 5: return "Audio/Timbre/Satellite/timbreA_";
			case 6: return "Audio/Timbre/Cellular/timbreF_";
			default: return "Audio/Timbre/Telegraph/timbreB_";
		}
	}

	private string GetFlowsForWorld(int worldID)
	{
		if (worldID == 7)
		{
			worldID = _advancedWorldID;
		}
		switch(worldID)
		{
			case 0: return kSignalFlows + "flow-telegraph-";
			case 1: return kSignalFlows + "flow-telegraph-";
			case 2: return kSignalFlows + "flow-telephone-";
			case 3: return kSignalFlows + "flow-computer-";
			case 4: return kSignalFlows + "flow-broadcast-";
			case 5: return kSignalFlows + "flow-satellite-";
			case 6: return kSignalFlows + "flow-cell-";
			default: return kSignalFlows + "flow-telegraph-";
		}
	}

	private string GetReceptiveLoopForWorld(int worldID)
	{
		if (worldID == 7)
		{
			worldID = _advancedWorldID;
		}
		switch(worldID)
		{
			case 0: return kSignalReceptive + "1-telegraph-SFX";
			case 1: return kSignalReceptive + "1-telegraph-SFX";
			case 2: return kSignalReceptive + "2-telephone-SFX";
			case 3: return kSignalReceptive + "3-computer-SFX";
			case 4: return kSignalReceptive + "4-broadcast-SFX";
			case 5: return kSignalReceptive + "5-satellite-SFX";
			case 6: return kSignalReceptive + "6-cellular-SFX";
			default: return kSignalReceptive + "1-telegraph-SFX";
		}
	}

	/// <summary>
	/// Exchange, and any group not listed, share the cable drag clip.
	/// </summary>
	private AudioClip GetSignalDragForGroup(ElementGroup group)
	{
		switch (group)
		{
			case ElementGroup.Cable: return _signalDragCable;
			case ElementGroup.Exchange: return _signalDragCable;
			case ElementGroup.Fibre: return _signalDragFibre;
			case ElementGroup.Wave: return _signalDragWave;
			default: return _signalDragCable;
		}
	}
}
