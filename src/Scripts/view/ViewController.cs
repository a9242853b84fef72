/*
 * Swaps location views and stacks overlays, both built from Resources prefabs that persist across
 * scene loads. A location request hides the current view first; when HandleHideComplete reports
 * that hide done, the view is destroyed and ShowLocation builds the target. Overlays stay in
 * _overlays until their hide completes, but showingOverlays leaves out those still hiding.
 * Replacing an overlay stores the new name and data, then opens it once the old one has finished
 * hiding.
 */
using System.Collections.Generic;
using UnityEngine;

/// Creates, shows and hides the location views and the overlays by name.
/// A location's prefab is `locationPath + name`, an overlay's `overlayPath + name`;
/// "GameReload" is the "Level" location loaded again.
public class ViewController : MonoBehaviour
{
    /*****************************************************************************************************/
    // vars

    public string locationPath = "Prefabs/View/Locations/";
    public string overlayPath = "Prefabs/View/Overlays/";

    public AbstractLocationView currentLocation { get; private set; }
    public string lastLocation { get; private set; }
    public string targetLocation { get; private set; }
    public string targetOverlay { get; private set; }

    private string _currentName;
    /// <summary>
    /// Kept here because the location is shown later, once the current view has hidden.
    /// </summary>
    private object _targetData;
    private object _overlayData;
    private List<AbstractOverlayView> _overlays = new List<AbstractOverlayView>();

    public AbstractOverlayView[] showingOverlays
    {
        // Because hiding overlays are excluded, one of the same name can be reopened while the old
        // one is still fading out.
        get { return _overlays.FindAll(o => !o.IsHiding).ToArray(); }
    }

    /*****************************************************************************************************/
    // locations

    public void RequestLocation(string name, object data = null, bool immediate = false)
    {
        targetLocation = name;
        _targetData = data;

        // The first request shows at once, as there is nothing to hide.
        if (currentLocation == null)
        {
            ShowLocation();
            return;
        }

        AbstractLocationView current = currentLocation;
        current.HideStart();

        // Shows without waiting for the hide, and only if currentLocation has not already changed
        // during HideStart, so the target is not shown twice.
        if (immediate && current == currentLocation)
        {
            ShowLocation();
        }
    }

    private void ShowLocation()
    {
        string name = targetLocation;
        // "GameReload" uses the "Level" scene and the "Level" prefab under locationPath.
        string scene = name == "GameReload" ? "Level" : name;
        // Leaving or reloading the level changes the scene: what the level made goes, the views stay
        if (currentLocation is ViewGame)
        {
            Application.LoadLevel(scene);
        }
        AbstractLocationView view = CreateView<AbstractLocationView>(locationPath + scene, GameDefs.kLayerView);
        if (view == null)
        {
            Debug.LogError("No view for location " + name);
            return;
        }

        // Updated only once a view exists; if the prefab is missing, the current location and
        // names stay as they were.
        lastLocation = _currentName;
        _currentName = name;
        currentLocation = view;

        view.Create(this);
        view.ShowStart(_targetData);
    }

    /*****************************************************************************************************/
    // overlays

    public void RequestOverlayOpen(string name, object data = null, AbstractOverlayView replacing = null)
    {
        if (replacing != null)
        {
            // The new overlay opens only from HandleHideComplete; if replacing is already hiding
            // or not listed, the request waits for the next overlay to finish hiding.
            targetOverlay = name;
            _overlayData = data;
            RequestOverlayClose(replacing);
            return;
        }

        // A second open of an overlay that is showing is ignored.
        if (IsOverlayShowing(name))
        {
            return;
        }

        AbstractOverlayView overlay = CreateView<AbstractOverlayView>(overlayPath + name, GameDefs.kLayerOverlay);
        if (overlay == null)
        {
            Debug.LogError("No view for overlay " + name);
            return;
        }

        _overlays.Add(overlay);
        overlay.Create(this);
        overlay.ShowStart(data);
    }

    public void RequestOverlayClose(string name)
    {
        // Only the first showing overlay with that name is closed.
        AbstractOverlayView overlay = System.Array.Find(showingOverlays, o => o.viewName == name);
        if (overlay != null)
        {
            RequestOverlayClose(overlay);
        }
    }

    public void RequestOverlayClose(AbstractOverlayView overlay)
    {
        // Keeps HideStart from running twice on the same overlay.
        if (!overlay.IsHiding && _overlays.Contains(overlay))
        {
            overlay.HideStart();
        }
    }

    public void RequestOverlayCloseAll()
    {
        // Iterates a snapshot array, so changes to _overlays during HideStart do not disturb the
        // loop.
        foreach (AbstractOverlayView overlay in showingOverlays)
        {
            RequestOverlayClose(overlay);
        }
    }

    public bool IsOverlayShowing(string name)
    {
        return System.Array.Exists(showingOverlays, o => o.viewName == name);
    }

    /*****************************************************************************************************/
    // view callbacks

    internal void HandleHideComplete(AbstractView view)
    {
        if (view == currentLocation)
        {
            view.DestroyView();
            ShowLocation();
        }
        else if (view is AbstractOverlayView && _overlays.Remove((AbstractOverlayView)view))
        {
            view.DestroyView();
            if (targetOverlay != null)
            {
                // Opened with no replacing overlay, so this does not loop back into another
                // replacement; the name is cleared afterwards.
                string name = targetOverlay;
                RequestOverlayOpen(name, _overlayData);
                targetOverlay = null;
            }
        }
    }

    /*****************************************************************************************************/
    // utils

    private T CreateView<T>(string path, int layer) where T : AbstractView
    {
        GameObject prefab = Resources.Load(path) as GameObject;
        // The prefab must exist and carry a T component, otherwise null is returned and the caller
        // logs the error.
        if (prefab == null || prefab.GetComponent<T>() == null)
        {
            return null;
        }

        Transform view = Instantiate(prefab.transform) as Transform;
        view.SetLayer(layer);
        // Survives Application.LoadLevel, so views go only through DestroyView.
        DontDestroyOnLoad(view.gameObject);
        return view.GetComponent<T>();
    }
}
