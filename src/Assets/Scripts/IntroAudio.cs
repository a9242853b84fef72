using UnityEngine;

public class IntroAudio : MonoBehaviour
{
	/// <summary>
	/// Resources path prefix that each clip name below is appended to.
	/// </summary>
	public const string kIntroAssets = "Audio/Events/Intro/";

	/// <summary>
	/// The six intro clips are null until LoadAssets runs and null again after UnloadAssets; each
	/// Play method does nothing while its clip is null.
	/// </summary>
	private AudioClip _introText;
	private AudioClip _introClick;
	private AudioClip _introFill;
	private AudioClip _introReceptive;
	private AudioClip _introRelease;
	private AudioClip _introFlow;

	private static IntroAudio _instance;

	/// <summary>
	/// Creates a GameObject carrying this component on first use when none exists; Awake then sets
	/// _instance, and a later Awake on another copy replaces it.
	/// </summary>
	public static IntroAudio instance 
	{ 
		get 
		{
			if (_instance == null) 
			{
				_instance = new GameObject("IntroAudio").AddComponent<IntroAudio>();
			}
			return _instance;
		}
	}

	protected void Awake()
	{
		_instance = this;
	}
	
	public void LoadAssets()
	{
		// _introText serves as the loaded flag for the whole set, so a repeat call skips both the
		// reload and the GameAudio load.
		if (_introText != null)
		{
			return;
		}

		_introText = Resources.Load<AudioClip> (kIntroAssets + "intro-text");
		_introClick = Resources.Load<AudioClip> (kIntroAssets + "intro-click");
		_introFill = Resources.Load<AudioClip> (kIntroAssets + "intro-fill-transition");
		_introReceptive = Resources.Load<AudioClip> (kIntroAssets + "intro-over-receptive");
		_introRelease = Resources.Load<AudioClip> (kIntroAssets + "intro-over-release");
		_introFlow = Resources.Load<AudioClip> (kIntroAssets + "intro-signal-flow");

		GameAudio.instance.LoadAssets (0, true);
	}

	public void UnloadAssets()
	{
		// The same flag in reverse: a call with nothing loaded returns without unloading
		// GameAudio.
		if (_introText == null)
		{
			return;
		}

		Resources.UnloadAsset (_introText);
		Resources.UnloadAsset (_introClick);
		Resources.UnloadAsset (_introFill);
		Resources.UnloadAsset (_introReceptive);
		Resources.UnloadAsset (_introRelease);
		Resources.UnloadAsset (_introFlow);

		_introText = null;
		_introClick = null;
		_introFill = null;
		_introReceptive = null;
		_introRelease = null;
		_introFlow = null;

		GameAudio.instance.UnloadAssets (true);
	}

	public void PlayText()
	{
		if (_introText == null)
		{
			return;
		}

		AudioController.PlayGUISound (_introText);
	}

	public void PlayClick()
	{
		if (_introClick == null)
		{
			return;
		}

		AudioController.PlayGUISound (_introClick);
	}

	public void PlayFill()
	{
		if (_introFill == null)
		{
			return;
		}
		
		AudioController.PlayGUISound (_introFill);
	}

	/// <summary>
	/// Unlike the other Play methods, this returns the AudioSource from AudioController so the
	/// caller can keep hold of the playing sound; it returns null when not loaded.
	/// </summary>
	public AudioSource PlayReceptive()
	{
		if (_introReceptive == null)
		{
			return null;
		}
		
		return AudioController.PlayGUISound (_introReceptive);
	}

	public void PlayRelease()
	{
		if (_introRelease == null)
		{
			return;
		}
		
		AudioController.PlayGUISound (_introRelease);
	}

	public void PlayFlow()
	{
		if (_introFlow == null)
		{
			return;
		}
		
		AudioController.PlayGUISound (_introFlow, 0.2f);
	}
}
