/*
 * Starts the application once the startup view has shown: initialises HOTween, loads the config
 * where needed, checks the web host against a blacklist, then after three frames opens the first
 * level on a first play or the Title location otherwise.
 */
using UnityEngine;

using Holoville.HOTween;
using Holoville.HOTween.Plugins;

public class ViewStartup : AbstractLocationView
{
    /*****************************************************************************************************/
    // constants

    public const string LOCATION = "Startup";

    /*****************************************************************************************************/
    // constructor
    public ViewStartup() : base(LOCATION)
    {
    }

    /*****************************************************************************************************/

    protected override void OnShowComplete()
    {
        base.OnShowComplete();

        HOTween.Init(true, false, false);

        // Load the config file first... and THEN start
        if(Application.isEditor == false && _controller.lastLocation == null)
        {
            if(ApplicationController.platform == Platform.Web)
            {
                // On web, StartUp waits for EventConfigLoaded, and the handler is attached before
                // LoadConfig so the event is not missed if raised during the call; elsewhere
                // StartUp runs straight after LoadConfig returns.
                ApplicationController.EventConfigLoaded += (HandleEventConfigLoaded);
                ApplicationController.LoadConfig();
            }
            else
            {
                ApplicationController.LoadConfig();
                StartUp();
            }
        }
        else
        {
            StartUp();
        }
    }

    private void HandleEventConfigLoaded (ApplicationController sender)
    {
        StartUp();
    }

    private void StartUp()
    {
        string host = string.Empty;
        try
        {
            // If the host lookup throws, host stays empty, and IsHostBlocked treats an empty host
            // as not blocked, so startup goes ahead.
            host = UtilsGeneric.GetHostName(Application.absoluteURL);
        }
        catch
        {
            // Do nothing, web security
        }
        bool hostBlocked = IsHostBlocked(host);
        // Only the web player can be stopped here.
        if(Application.isWebPlayer == false || hostBlocked == false)
        {
            StartCoroutine(RoutineStartup());
        }
        else
        {
            // A blocked host only logs, so no next location is ever requested.
            Debug.LogError("Domain blocked " + UtilsGeneric.GetHostName(Application.absoluteURL));
        }
    }

    /*****************************************************************************************************/
    // coroutines

    /*****************************************************************************************************/

    private System.Collections.IEnumerator RoutineStartup()
    {
        // Wait for cameras
        yield return null;
        yield return null;
        yield return null;

        // Go to next location once initialized
        if(PlayerController.IsFirstTimePlay())
        {
            // The first play goes straight into level 0 rather than the title screen.
            RequestLocation("Level", DataController.GetLevelAt(0));
        }
        else
        {
            RequestLocation("Title", null);
        }
    }
    /*****************************************************************************************************/
    // utils
    private bool IsHostBlocked(string hostName)
    {
        // Non-web platforms and empty host names are never blocked.
        if(ApplicationController.platform != Platform.Web || string.IsNullOrEmpty(hostName))
        {
            return false;
        }

        int count = ApplicationDefs.CONFIG_HOST_BLACKLIST.Length;
        for(int i = 0;i < count;i++)
        {
            // Matching is by substring: an entry "xabcx" blocks host "abc", since the entry
            // contains the host name.
            if(ApplicationDefs.CONFIG_HOST_BLACKLIST[i].Contains(hostName))
            {
                return true;
            }
        }
        return false;
    }
}
