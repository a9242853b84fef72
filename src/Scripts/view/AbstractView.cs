/*
 * Gives every view a fixed lifecycle driven by ViewController. Create stores the controller and
 * calls OnCreate, and ShowStart and HideStart hand off to virtual hooks whose defaults finish at
 * once. A subclass that animates must call OnShowComplete and OnHideComplete itself, since
 * IsShowing and the controller's HandleHideComplete depend on them.
 */
using UnityEngine;

/// The shared base of the location views and the overlays: a named view that the ViewController creates,
/// shows and hides. The view calls OnShowComplete / OnHideComplete itself when its animations end.
public abstract class AbstractView : MonoBehaviour
{
    /*****************************************************************************************************/
    // vars

    protected ViewController _controller;

    private string _viewName;

    public bool IsShowing { get; private set; }
    public bool IsHiding { get; private set; }

    public string viewName
    {
        get { return _viewName; }
    }

    /*****************************************************************************************************/
    // constructor
    public AbstractView(string name)
    {
        _viewName = name;
    }

    /*****************************************************************************************************/
    // controller

    internal void Create(ViewController controller)
    {
        // The controller is stored before OnCreate so that overrides can already make requests.
        _controller = controller;
        OnCreate();
    }

    internal void ShowStart(object data)
    {
        OnShowStart(data);
    }

    internal void HideStart()
    {
        // Set before the hook runs, so handlers that check IsHiding ignore input from the first
        // moment of hiding. Nothing in this class clears it again.
        IsHiding = true;
        OnHideStart();
    }

    /*****************************************************************************************************/
    // lifecycle

    protected virtual void OnCreate()
    {
    }

    protected virtual void OnShowStart(object data)
    {
        OnShowComplete();
    }

    protected virtual void OnShowComplete()
    {
        IsShowing = true;
    }

    protected virtual void OnHideStart()
    {
        OnHideComplete();
    }

    protected virtual void OnHideComplete()
    {
        IsShowing = false;
        // IsShowing is cleared before the controller is told, so anything the controller triggers
        // sees the view as no longer showing.
        _controller.HandleHideComplete(this);
    }

    public virtual void DestroyView()
    {
        Destroy(gameObject);
    }

    /*****************************************************************************************************/
    // requests

    protected void RequestLocation(string name, object data = null)
    {
        _controller.RequestLocation(name, data);
    }

    protected void RequestOverlayOpen(string name, object data = null, bool replace = false)
    {
        // The replace flag only has effect on overlays: from a location view the cast yields null
        // and nothing is replaced.
        _controller.RequestOverlayOpen(name, data, replace ? this as AbstractOverlayView : null);
    }

    protected void RequestOverlayClose(string name)
    {
        _controller.RequestOverlayClose(name);
    }
}

public abstract class AbstractLocationView : AbstractView
{
    public AbstractLocationView(string name) : base(name)
    {
    }
}

public abstract class AbstractOverlayView : AbstractView
{
    public AbstractOverlayView(string name) : base(name)
    {
    }

    protected void close()
    {
        _controller.RequestOverlayClose(this);
    }
}
