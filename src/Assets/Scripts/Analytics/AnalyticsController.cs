/*
 * Sends usage data to Google Universal Analytics, gated by two player-controlled switches stored
 * in PlayerPrefs. Awake records the scene instance and reads the switches. When analytics is on,
 * Init sets up the analytics client once, sends an opening page or app view, and reports a batch
 * of hardware details rounded into coarse buckets. The static Track methods check for a connection
 * and the analytics switch, run Init lazily, and forward a single hit. A random client ID is kept
 * in PlayerPrefs; Reset regenerates it and repeats the start-up hits.
 */
using UnityEngine;
using System.Text;
using System.Collections;
using System;
using System.Collections.Generic;

public class AnalyticsController : MonoBehaviour
{
	public const string TRACKING_SERVER = "http://tracking.example/ia/services/";
	
	/// <summary>
	/// Category for the one-off hardware events; it also forms the PlayerPrefs key that records
	/// when they were last sent.
	/// </summary>
	private const string SYSTEM_INFO_CATEGORY = "SystemInfo_since_v1.2.1";
	
	/// <summary>
	/// Init picks the tracking ID by platform: appTrackingID on mobile, webTrackingID elsewhere.
	/// </summary>
	public string webTrackingID = string.Empty;
	public string appTrackingID = string.Empty;
	public string appName = string.Empty;
	public bool useHTTPS = false;
	/// <summary>
	/// These inspector flags only matter in the editor; outside it, tracking is on unless the
	/// player has turned it off.
	/// </summary>
	public bool sessionsInEditor = false;
	public bool analyticsInEditor = false;
	
	private static GoogleUniversalAnalytics _gua;
	private static bool _init = false;
	private static AnalyticsController _instance;
	
	private static bool _trackingSessions;
	private static bool _trackingAnalytics;
	
	private static string _hostName;
	
	public static string hostname
	{
		get { return _hostName; }
	}
	
	public static bool sessionTrackingEnabled
	{
		get { return _trackingSessions; }
		set { _trackingSessions = value; PlayerPrefs.SetInt("keyTrackingSessions", value ? 1 : 0); }
	}
	
	public static bool analyticsTrackingEnabled
	{
		get { return _trackingAnalytics; }
		// Enabling analytics here does not call Init; the next Track call initialises lazily.
		set { _trackingAnalytics = value; PlayerPrefs.SetInt("keyTrackingAnalytics", value ? 1 : 0); }
	}
	
	protected void Awake()
	{
		_init = false;
		_instance = this;
		
		// A missing preference counts as enabled, so tracking is opt-out; in the editor, the
		// matching inspector flag must also be set.
		_trackingSessions = (sessionsInEditor || !Application.isEditor) && (!PlayerPrefs.HasKey("keyTrackingSessions") || PlayerPrefs.GetInt("keyTrackingSessions") == 1);
		_trackingAnalytics = (analyticsInEditor || !Application.isEditor) && (!PlayerPrefs.HasKey("keyTrackingAnalytics") || PlayerPrefs.GetInt("keyTrackingAnalytics") == 1);
		
		if (_trackingAnalytics) Init();
	}
	
	private static void Init()
	{
		// The _init guard sends the start-up hits and the system report only once; Reset clears it
		// so they are sent again.
		if (_init) return;
		
		_init = true;
		
		_gua = GoogleUniversalAnalytics.Instance;
		_gua.useOfflineCache = false;
		// Init reads fields of the instance set in Awake, so an AnalyticsController must have
		// woken before any Track call can initialise.
		_gua.initialize(_instance, 
						ApplicationController.platform == Platform.Mobile ? _instance.appTrackingID : _instance.webTrackingID, 
						GetClientID(),
						_instance.appName,
						"1.2.1",
						_instance.useHTTPS, 
						string.Empty);
		
		try
		{
			// A failure to parse the page URL leaves the host name empty rather than stopping
			// initialisation; the host name is later used for web page views.
			_hostName = UtilsGeneric.GetHostName(Application.absoluteURL);
		}
		catch
		{
			_hostName = string.Empty;
		}
		
		// Mobile builds report an app view with a screen name; other builds report a page view
		// with host, path and title.
		_gua.beginHit(ApplicationController.platform == Platform.Mobile ? GoogleUniversalAnalytics.HitType.APPVIEW : GoogleUniversalAnalytics.HitType.PAGEVIEW);
		
		if (ApplicationController.platform == Platform.Mobile)
		{
			_gua.addScreenName("Init");
		}
		else
		{
			_gua.addDocumentHostName(_hostName);
			_gua.addDocumentPath("/Init", false);
			_gua.addDocumentTitle("Init");
		}
		
		_gua.sendHit();
		
		// Numeric facts are sent both as a label string and as the event value; text-only facts
		// pass -1 as the value.
		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "ScreenDPI",                (int)Screen.dpi + string.Empty, (int)Screen.dpi);
		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "ScreenResolution", string.Empty + Screen.currentResolution.width + "x" + Screen.currentResolution.height, -1);
		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "ViewportSize", string.Empty + Screen.width + "x" + Screen.height, -1);
		
		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "operatingSystem",        SystemInfo.operatingSystem, -1);
		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "processorType",          SystemInfo.processorType, -1);
		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "processorCount",         SystemInfo.processorCount + string.Empty, SystemInfo.processorCount);
		// Sizes are rounded down to a bucket to keep the number of distinct labels small, while
		// the exact figure stays in the value: 3000 becomes 128 * 23 = 2944.
		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "systemMemorySize",        (128*(SystemInfo.systemMemorySize/128)) + string.Empty, SystemInfo.systemMemorySize);
		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "graphicsMemorySize",      (16 *(SystemInfo.graphicsMemorySize/16))+string.Empty, SystemInfo.graphicsMemorySize);
		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "graphicsDeviceName",      SystemInfo.graphicsDeviceName, -1);
		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "graphicsDeviceVendor",    SystemInfo.graphicsDeviceVendor, -1);
		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "graphicsDeviceID",        SystemInfo.graphicsDeviceID + string.Empty, SystemInfo.graphicsDeviceID);
		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "graphicsDeviceVendorID",  SystemInfo.graphicsDeviceVendorID + string.Empty, SystemInfo.graphicsDeviceVendorID);
		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "graphicsDeviceVersion",   SystemInfo.graphicsDeviceVersion, -1);
		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "graphicsShaderLevel",     SystemInfo.graphicsShaderLevel + string.Empty, SystemInfo.graphicsShaderLevel);

		// Generalize graphicsPixelFillrate by grouping it into rough pools, to reduce cardinality of events generated from this setting
		int graphicsFillrateGranularity=5000;
		// Later checks overwrite earlier ones, so the smallest matching threshold sets the bucket.
		// 3700 uses 500 and reports 3500, 150 uses 20 and reports 140, and 50000 keeps 5000 and
		// reports 50000.
		if (SystemInfo.graphicsPixelFillrate < 40000) graphicsFillrateGranularity = 2000;
		if (SystemInfo.graphicsPixelFillrate < 10000) graphicsFillrateGranularity = 1000;
		if (SystemInfo.graphicsPixelFillrate <  4000) graphicsFillrateGranularity =  500;
		if (SystemInfo.graphicsPixelFillrate <  1300) graphicsFillrateGranularity =  100;
		if (SystemInfo.graphicsPixelFillrate <   200) graphicsFillrateGranularity =   20;
		if (SystemInfo.graphicsPixelFillrate <   100) graphicsFillrateGranularity =   10;

		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "graphicsPixelFillrate",   (graphicsFillrateGranularity*(SystemInfo.graphicsPixelFillrate/graphicsFillrateGranularity))+string.Empty, SystemInfo.graphicsPixelFillrate);
		
		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "deviceType",           SystemInfo.deviceType + string.Empty, -1);
		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "maxTextureSize",        (512*(SystemInfo.maxTextureSize/512)) + string.Empty, SystemInfo.maxTextureSize);
		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "supports3DTextures",     SystemInfo.supports3DTextures ? "yes" : "no", SystemInfo.supports3DTextures ? 1 : 0);
		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "supportsComputeShaders", SystemInfo.supportsComputeShaders ? "yes" : "no", SystemInfo.supportsComputeShaders ? 1 : 0);
		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "supportsInstancing",     SystemInfo.supportsInstancing ? "yes" : "no", SystemInfo.supportsInstancing ? 1 : 0);
		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "npotSupport",            SystemInfo.npotSupport + string.Empty, -1);
		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "supportsShadows",        SystemInfo.supportsShadows ? "yes" : "no", SystemInfo.supportsShadows ? 1 : 0);
		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "supportsRenderTextures", SystemInfo.supportsRenderTextures ? "yes" : "no", SystemInfo.supportsRenderTextures ? 1 : 0);

		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "supportedRenderTargetCount", SystemInfo.supportedRenderTargetCount + string.Empty, SystemInfo.supportedRenderTargetCount);

		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "deviceModel", SystemInfo.deviceModel, -1);

		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "supportsAccelerometer", SystemInfo.supportsAccelerometer ? "yes" : "no", SystemInfo.supportsAccelerometer ? 1 : 0);
		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "supportsGyroscope", SystemInfo.supportsGyroscope ? "yes" : "no", SystemInfo.supportsGyroscope ? 1 : 0);
		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "supportsLocationService", SystemInfo.supportsLocationService ? "yes" : "no", SystemInfo.supportsLocationService ? 1 : 0);
		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "supportsVibration", SystemInfo.supportsVibration ? "yes" : "no", SystemInfo.supportsVibration ? 1 : 0);

		_gua.sendEventHit(SYSTEM_INFO_CATEGORY, "supportsImageEffects", SystemInfo.supportsImageEffects ? "yes" : "no", SystemInfo.supportsImageEffects ? 1 : 0);
		
		// Stores the Unix time, in seconds, of this report and writes PlayerPrefs to disk right
		// away.
		PlayerPrefs.SetInt("GoogleUniversalAnalytics_" + SYSTEM_INFO_CATEGORY, GetPOSIXTime());
		PlayerPrefs.Save();
	}
	
	private void SendForm(WWWForm form)
	{
		StartCoroutine(_SendForm(form));
	}
	
	private IEnumerator _SendForm(WWWForm form)
	{
		WWW www = new WWW(TRACKING_SERVER, form);
		
		yield return www;
	}
	
	public static void Reset()
	{
		// Forces a new client ID. The analytics client is re-initialised with it right away only
		// when connected and tracking; otherwise the next Track call does it.
		GetClientID(true);
		
		_init = false;
		
		if (ApplicationController.HasInternetConnection && _trackingAnalytics)
		{
			Init();
		}
	}
	
	public static void TrackError(string message, bool fatal)
	{
		// Each Track method skips silently when offline or when analytics is off; nothing is
		// queued here.
		if (ApplicationController.HasInternetConnection && _trackingAnalytics)
		{
			if (!_init) Init();
			
			_gua.sendExceptionHit(message, fatal);
		}
	}
	
	public static void TrackPage(string pageName)
	{
		if (ApplicationController.HasInternetConnection && _trackingAnalytics)
		{
			if (!_init) Init();
			
			// The page name becomes the path, prefixed with a slash, and also the title: "Menu" is
			// sent as /Menu with title Menu.
			_gua.sendPageViewHit(_hostName, "/" + pageName, pageName);
		}
	}
	
	public static void TrackEvent(string category, string action, string label = "", int value = -1)
	{
		if (ApplicationController.HasInternetConnection && _trackingAnalytics)
		{
			if (!_init) Init();
			
			_gua.sendEventHit(category, action, label, value);
		}
	}
	
	public static void TrackButtonEvent(string buttonName)
	{
		TrackEvent("Button", buttonName);
	}
	
	public static void TrackLevelEvent(LevelVO level, string levelEvent, float playTime = -1)
	{
		// The play time is rounded to a whole number, so 12.6 is sent as 13; the default -1 stays
		// -1, the same value TrackEvent uses when no value is given.
		TrackEvent("Level", levelEvent, level.name, Mathf.RoundToInt(playTime)); // tracking changed to int precision.
	}
	
	public static void TrackObjectiveComplete(ObjectiveVO objective)
	{
		TrackEvent("Objective", "Complete", objective.id + string.Empty);
	}
	
	public static void TrackAchievementComplete(string name)
	{
		// AchievementController calls this the first time each achievement flag is set.
		TrackEvent("Achievement", "Complete", name);
	}
	
	public static void TrackWorldComplete(WorldVO world)
	{
		// The world's numeric id is sent as the event label.
		TrackEvent("World", "Complete", world.id + string.Empty);
	}
	
	public static void TrackWorldUnlocked(WorldVO world)
	{
		TrackEvent("World", "Unlocked", world.id + string.Empty);
	}
	
	public static void TrackSession(int levelSessionID, SessionState state, float time, List<RecordedAction> actions, int playCount, ObjectiveVO[] objectives = null)
	{
	}
	
	public static string GetClientID(bool force = false)
	{
		string clientID = string.Empty;
		
		if (PlayerPrefs.HasKey("keyAnalyticsClientID"))
		{
			clientID = PlayerPrefs.GetString("keyAnalyticsClientID");
		}
		
		// A stored ID shorter than eight characters is replaced, just as when none exists or force
		// is set.
		if (force || clientID.Length < 8 || !PlayerPrefs.HasKey("keyAnalyticsClientID"))
		{
			// The seed is a random non-negative int written as at least eight hex digits, so 255
			// gives 000000ff, followed by the device identifier.
			char[] sh = (UnityEngine.Random.Range(0,int.MaxValue).ToString("x8") + SystemInfo.deviceUniqueIdentifier).ToCharArray();
			
			// Each of the first eight characters is swapped with a random position anywhere in the
			// string, mixing the random and device parts. Range with ints excludes its upper
			// bound, so the index stays in range.
			for( int i=0; i < 8; i++ )
			{
				char swp     = sh[i];
				int first    = UnityEngine.Random.Range(0,sh.Length);
				sh[i]        = sh[first];
				sh[first]    =  swp;
			}
			
			clientID = new string(sh);
			
			// The new ID is saved at once, so later calls and launches return it until the next
			// forced reset.
			PlayerPrefs.SetString("keyAnalyticsClientID", clientID);
			PlayerPrefs.Save();
		}
		
		return clientID;
	}

	private static int GetPOSIXTime()
	{
		// Whole seconds since the Unix epoch in UTC, truncated to int.
		return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
	}
}
