/*
 * Watches the screen size each frame and raises EventResolutionChanged when it changes, and
 * fetches a remote XML config by coroutine, one request at a time. The parsed values go into the
 * ApplicationDefs config fields, and EventConfigLoaded fires whether or not loading worked. Static
 * accessors give the platform, the DPI scale and the camera size in scaled units. LoadConfig does
 * nothing until Awake has set the instance.
 */
using System.Collections;
using System.Xml;
using UnityEngine;

public enum Platform
{
	Web,
	Mobile
}

/// The application's scene object: the view controller, the remote config and the screen services.
public class ApplicationController : ViewController
{
	/*****************************************************************************************************/
	// events

	public delegate void ApplicationControllerEvent(ApplicationController sender);

	public static event ApplicationControllerEvent EventResolutionChanged;
	public static event ApplicationControllerEvent EventConfigLoaded;

	/*****************************************************************************************************/
	// vars

	private static ApplicationController _instance;
	/// <summary>
	/// Static so that LoadConfig can refuse a second request while one is running; Awake resets it.
	/// </summary>
	private static bool _loadingConfig = false;

	private int _screenWidth;
	private int _screenHeight;

	public static bool IsConfigLoaded { get; private set; }

	public static Platform platform
	{
		get { return Application.isWebPlayer ? Platform.Web : Platform.Mobile; }
	}

	public static bool IsHighDPI
	{
		get { return Screen.dpi >= 200; }
	}

	public static bool IsHighDPIAssets
	{
		get { return scale > 1; }
	}

	/// <summary>
	/// 2 at 200 dpi or more, else 1; at 326 dpi a 1536-pixel-wide camera gives 768 in
	/// mainCameraDimensions.
	/// </summary>
	public static float scale
	{
		get { return IsHighDPI ? 2 : 1; }
	}

	public static Vector2 mainCameraDimensions
	{
		get { return new Vector2(Camera.main.pixelWidth / scale, Camera.main.pixelHeight / scale); }
	}

	public static bool HasInternetConnection
	{
		get { return Application.internetReachability != NetworkReachability.NotReachable; }
	}

	/*****************************************************************************************************/

	protected void Awake()
	{
		_instance = this;
		IsConfigLoaded = false;
		_loadingConfig = false;
		_screenWidth = Screen.width;
		_screenHeight = Screen.height;
	}

	protected void Update()
	{
		if (Screen.width != _screenWidth || Screen.height != _screenHeight)
		{
			_screenWidth = Screen.width;
			_screenHeight = Screen.height;
			if (EventResolutionChanged != null)
			{
				EventResolutionChanged(this);
			}
		}
	}

	/*****************************************************************************************************/
	// urls

	public static void OpenURL(string url, bool newWindow = false)
	{
		if (newWindow && platform == Platform.Web)
		{
			// Only the web player opens a new browser tab; elsewhere newWindow is ignored.
			Application.ExternalEval("window.open('" + url + "', '_blank');");
		}
		else
		{
			Application.OpenURL(url);
		}
	}

	/*****************************************************************************************************/
	// config

	public static void LoadConfig()
	{
		// A call made before Awake or during a load is dropped, not queued.
		if (!_loadingConfig && _instance != null)
		{
			_loadingConfig = true;
			_instance.StartCoroutine(_instance.RoutineLoadConfig());
		}
	}

	private IEnumerator RoutineLoadConfig()
	{
		WWW www = new WWW(ApplicationDefs.URL_CONFIG);
		yield return www;

		// Without a config the game goes on, and a later title tries again
		_loadingConfig = false;
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.LogWarning("Config not loaded: " + www.error);
		}
		else
		{
			try
			{
				ParseConfig(www.text);
				IsConfigLoaded = true;
			}
			catch (XmlException e)
			{
				Debug.LogWarning("Config not loaded: " + e.Message);
			}
		}
		// Raised on failure too, so listeners must read IsConfigLoaded.
		if (EventConfigLoaded != null)
		{
			EventConfigLoaded(this);
		}
	}

	public static void ParseConfig(string xml)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(xml);
		// LastChild is taken as the root element, which passes over a leading XML declaration.
		XmlNode config = doc.LastChild;

		XmlNode banner = config.SelectSingleNode("banner");
		// A missing banner means disabled with empty text and url; only the exact value "true"
		// enables it.
		ApplicationDefs.CONFIG_BANNER_ENABLED = banner != null && banner.Attributes["enabled"].Value == "true";
		ApplicationDefs.CONFIG_BANNER_TEXT = banner != null ? banner.Attributes["text"].Value : string.Empty;
		ApplicationDefs.CONFIG_BANNER_URL = banner != null ? banner.Attributes["url"].Value : string.Empty;

		XmlNode apps = config.SelectSingleNode("apps");
		// Unlike the banner, a missing apps node leaves apps enabled.
		ApplicationDefs.CONFIG_APPS_ENABLED = apps == null || apps.Attributes["enabled"].Value == "true";

		XmlNodeList hosts = config.SelectNodes("blacklist/host");
		// With no blacklist hosts the list becomes an empty array, not null.
		ApplicationDefs.CONFIG_HOST_BLACKLIST = new string[hosts.Count];
		for (int i = 0; i < hosts.Count; i++)
		{
			ApplicationDefs.CONFIG_HOST_BLACKLIST[i] = hosts[i].InnerText;
		}
	}
}
