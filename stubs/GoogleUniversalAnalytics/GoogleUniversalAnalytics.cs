// Stand-in for the "Google Universal Analytics for Unity" plug-in (Strobotnik): builds the same hits but, instead
// of sending them to Google, prints one line per hit to Console.Out. Not the plug-in; a small working replacement.
using System;
using System.Text;
using UnityEngine;

public sealed class GoogleUniversalAnalytics
{
	public enum HitType
	{
		PAGEVIEW,
		APPVIEW,
		EVENT,
		EXCEPTION
	}

	private static GoogleUniversalAnalytics _instance;

	public bool useOfflineCache;

	private string _trackingID;
	private string _clientID;
	private string _appName;
	private string _appVersion;
	private StringBuilder _hit;

	static GoogleUniversalAnalytics()
	{
		StandIn.OnReset += () => _instance = null;
	}

	public static GoogleUniversalAnalytics Instance
	{
		get { return _instance ?? (_instance = new GoogleUniversalAnalytics()); }
	}

	public void initialize(MonoBehaviour analyticsHelperBehaviour, string trackingID, string clientID, string appName, string appVersion, bool useHTTPS, string offlineCacheFilePath)
	{
		_trackingID = trackingID;
		_clientID = clientID;
		_appName = appName;
		_appVersion = appVersion;
		_hit = null;
	}

	// Starts a hit; false (nothing is built) until initialize was called.
	public bool beginHit(HitType hitType)
	{
		if (_clientID == null)
		{
			_hit = null;
			return false;
		}
		_hit = new StringBuilder("[Analytics] ").Append(hitType.ToString().ToLowerInvariant());
		Add("tid", _trackingID);
		Add("cid", _clientID);
		if (hitType == HitType.APPVIEW) Add("app", _appName + " " + _appVersion);
		return true;
	}

	public void addScreenName(string screenName)
	{
		Add("screen", screenName);
	}

	public void addDocumentHostName(string hostName)
	{
		Add("host", hostName);
	}

	// escape: the path is URL-encoded (its '/' kept)
	public void addDocumentPath(string path, bool escape)
	{
		Add("path", escape ? Uri.EscapeDataString(path ?? string.Empty).Replace("%2F", "/") : path);
	}

	public void addDocumentTitle(string title)
	{
		Add("title", title);
	}

	// With no connection (and no offline cache) the hit is dropped.
	public void sendHit()
	{
		if (_hit != null && Application.internetReachability != NetworkReachability.NotReachable) Console.Out.WriteLine(_hit.ToString());
		_hit = null;
	}

	// value -1: no value
	public void sendEventHit(string category, string action, string label, int value)
	{
		if (!beginHit(HitType.EVENT)) return;
		Add("category", category);
		Add("action", action);
		if (!string.IsNullOrEmpty(label)) Add("label", label);
		if (value >= 0) Add("value", value.ToString());
		sendHit();
	}

	public void sendExceptionHit(string description, bool isFatal)
	{
		if (!beginHit(HitType.EXCEPTION)) return;
		Add("description", description);
		Add("fatal", isFatal ? "1" : "0");
		sendHit();
	}

	public void sendPageViewHit(string hostName, string path, string title)
	{
		if (!beginHit(HitType.PAGEVIEW)) return;
		addDocumentHostName(hostName);
		addDocumentPath(path, false);
		addDocumentTitle(title);
		sendHit();
	}

	private void Add(string key, string value)
	{
		if (_hit != null) _hit.Append(' ').Append(key).Append("=\"").Append(value).Append('"');
	}
}
