/*
 * Detects whether the game runs in a web player on a Kongregate page, asks the page's JavaScript
 * support to initialise the API, and raises EventConnected once the page calls back into
 * OnKongregateAPILoaded. SubmitStat goes straight to the page through ExternalCall and does not
 * check IsConnected.
 */
using UnityEngine;
using System;

public class KongregateAPI : MonoBehaviour 
{
	public delegate void KongregateEvent( KongregateAPI sender );
	public event KongregateEvent EventConnected;
	
	public static KongregateAPI instance { get; private set; }
	public bool IsConnected { get; private set; }

	protected void Awake()
	{
		// Each Awake overwrites the static instance, so with several components the last one
		// awakened wins.
		instance = this;
		IsConnected = false;
	}

	// returns true if we're hosted on kongregate
	public bool IsKongregate
	{
		get 
		{
			return Application.isWebPlayer && UtilsGeneric.GetHostName(Application.absoluteURL).Contains("kongregate");
		}
	}
	
	// connect to kongregate API 
	public void Connect()
	{
		if (!IsConnected && IsKongregate)
		{
			// The object's name and the callback method name tell the page where to send its
			// reply, and the script does nothing if kongregateUnitySupport is undefined.
			Application.ExternalEval ("if(typeof(kongregateUnitySupport) != 'undefined'){ kongregateUnitySupport.initAPI('" + 
			                          gameObject.name + "', 'OnKongregateAPILoaded');};"); 
		}
	}

	public void SubmitStat( string name, int value )
	{
		Application.ExternalCall ("kongregate.stats.submit", name, value);
	}
	
	#region external events

	private void OnKongregateAPILoaded( string userInfoString )
	{
		// The user info string is ignored; only the flag is set before listeners run.
		IsConnected = true;

		if( EventConnected != null )
		{
			EventConnected( this );
		}
	}

	#endregion
}
