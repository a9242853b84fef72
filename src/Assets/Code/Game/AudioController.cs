using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each GUI sound plays through one of a fixed pool of child AudioSources. The pool is recycled, so
/// a new sound can cut off the oldest one when every source is busy.
/// </summary>
public class AudioController : MonoBehaviour
{
	public delegate void AudioControllerEvent();
	public static event AudioControllerEvent EventMusicToggled;
	public static event AudioControllerEvent EventFXToggled;
	
	private static bool _init = false;
	private static List<AudioSource> _cacheGUISound;

	public int cacheCount = 10;
    public bool musicEnabled = true;
    public bool fxEnabled = true;
    
	public static bool IsMusicEnabled {
		get {
			// A missing key counts as enabled, so audio is on for a new install.
			return !PlayerPrefs.HasKey("keyAudioMusic") || PlayerPrefs.GetInt("keyAudioMusic") == 1;
		}
		set {
			bool wasEnabled = IsMusicEnabled;
			PlayerPrefs.SetInt("keyAudioMusic", (value) ? 1 : 0);

			if (value != wasEnabled) {
				if (EventMusicToggled != null) {
					EventMusicToggled();
				}
			}
		}
	}
	public static bool IsFXEnabled {
		get {
			return !PlayerPrefs.HasKey("keyAudioFX") || PlayerPrefs.GetInt("keyAudioFX") == 1;
		}
		set {
			// Unlike music, this raises EventFXToggled on every set, even if the value has not
			// changed.
			PlayerPrefs.SetInt("keyAudioFX", (value) ? 1 : 0);
			if (EventFXToggled != null) {
					EventFXToggled();
			}
		}
	}

	protected void Awake ()
	{
		_init = true;
		_cacheGUISound = new List<AudioSource>();

        // The inspector toggles override the stored preferences only in the editor. A setter may
        // raise its toggle event here.
        if (Application.isEditor) {
            IsMusicEnabled = musicEnabled;
            IsFXEnabled = fxEnabled;
        }

		// cacheCount must be at least 1, because GetGUISource falls back to element 0.
		for (int i = 0; i < cacheCount; i++) {
			AudioSource toCache = CreateAudioSource(transform, "GUISoundCache" + _cacheGUISound.Count, false, 1f);
			_cacheGUISound.Add(toCache);
		}
	}

	private static void CleanupSources () {
		for (int i = 0, length = _cacheGUISound.Count; i < length; i++) {
			AudioSource audioSource = _cacheGUISound[i];
			if (!audioSource.isPlaying) {
				audioSource.clip = null;
			}
		}
	}

	public static AudioSource PlayGUISound (string resource, float delay = 0) {
		return PlayGUISound(Resources.Load<AudioClip>(resource), delay);
	}

	public static AudioSource PlayGUISound (AudioClip clip, float delay = 0) {
		if (_init == false) {
			// Initialize the shared AudioController instance within the game scene if it doesn't exist
			Init();
		}

		// Returns null while FX is off, so callers must handle null.
		if (IsFXEnabled == false) {
			return null;
		}

		AudioSource guiSource = GetGUISource();
		if (guiSource.clip != null) {
			guiSource.Stop();
		}

		guiSource.clip = clip;

		if (delay > 0) {
			guiSource.PlayDelayed(delay);
		} else {
			guiSource.Play();
		}

		return guiSource;
	}

	public static AudioSource GetGUISource ()
	{
		if (_init == false) {
			// Initialize the shared AudioController instance within the game scene if it doesn't exist
			Init();
		}

		AudioSource target = null;

		// Clear sources references that aren't being used for sound playback
		CleanupSources();

		for (int i = 0, length = _cacheGUISound.Count; i < length; i++) {
			AudioSource audioSource = _cacheGUISound[i];
			if (audioSource.isPlaying == false) {
				target = audioSource;
				break;
			}
		}

		if (target == null) {
			// All sources are currently being used for GUI sound playback:
			// grab the first one instead
			target = _cacheGUISound[0];
		}

		// Move the AudioSource to the end of the list
		_cacheGUISound.Remove(target);
		_cacheGUISound.Add(target);

		// Stop and reset the AudioSource
		if (target.clip != null) {
			target.Stop();
		}
		
		target.clip = null;
		target.loop = false;
		target.pitch = 1;
		target.timeSamples = 0;
		target.volume = 1;

		return target;
	}

	public static AudioSource CreateAudioSource (Transform parent, string name, bool loop, float volume = 1)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		go.AddComponent<AudioSource>();
		
		AudioSource source = go.GetComponent<AudioSource>();
		// playOnAwake is off, so a new source stays silent until Play is called.
		source.playOnAwake = false;
		source.loop = loop;
		source.volume = volume;

		return source;
	}

	private static void Init ()
	{
		// Create an AudioController instance on a separate GameObject
		GameObject go = new GameObject("AudioController");
		// AddComponent runs Awake straight away, so _init and the pool are ready before the caller
		// continues.
		go.AddComponent<AudioController>();

		// Add an AudioListener to the scene
		if (FindObjectOfType<AudioListener>() == null) {
			go.AddComponent<AudioListener>();
		}
	}
}
