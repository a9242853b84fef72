/*
 * Shows a tutorial step as an overlay with a tooltip, and closes it on a click or on the tooltip's
 * own close event. OnCreate wires both components, hides the tooltip and locks the display. Once
 * the overlay reports setup, Show runs after a 0.1-second delay. Closing unhooks the tooltip,
 * hides both parts, unlocks the display and raises EventOverlayClosed after the overlay's
 * tween-out time, destroying the object too if destroy is set.
 */
using UnityEngine;

public class TutorialWithOverlay : TutorialGeneric {
    public string tooltipHeaderID;
    public string tooltipBodyID;
    public float tooltipDelay;
    public bool tweenShow;
    public bool destroy;

    protected TutorialOverlayRenderer _overlay;
    protected TutorialToolip _tooltip;
    protected Camera _cameraTutorial;
    protected float _showTime;
    protected bool _showing;
    protected Vector3 _tooltipStart;

    public event TutorialOverlayEvent EventOverlayClosed;

    protected override void OnCreate() {
        base.OnCreate();
        this._cameraTutorial = this.transform.FindChild("CameraTutorial").camera;

        this._overlay = this.GetComponentInChildren<TutorialOverlayRenderer>();
        // Subscribed before the overlay's Setup call below, so a setup event raised within that
        // call still reaches the handler.
        this._overlay.EventSetup += HandleEventSetup;

        this._tooltip = this.GetComponentInChildren<TutorialToolip>();
        // Kept so AlignComponents can reset the tooltip before moving it into GUI space again.
        this._tooltipStart = this._tooltip.transform.position;
        this._tooltip.EventClose += HandleEventClose;
        this._tooltip.Setup(this.tooltipHeaderID, this.tooltipBodyID);
        this._tooltip.gameObject.SetActive(false);

        this._overlay.Setup(this._cameraTutorial);
        this.MoveToGUI(this._tooltip, true);
        this._display.IsLocked = true;
    }

    private void HandleEventSetup() {
        this.Invoke("Show", 0.1f);
    }

    protected virtual void Show() {
        this._tooltip.gameObject.SetActive(true);
        this._overlay.Show(this.tweenShow);
        this._tooltip.Show(true, this.tooltipDelay);
        this._showTime = Time.time;
        this._showing = true;
    }

    protected void Update() {
        // A click counts only 0.4 s past the tooltip delay; with tooltipDelay 0.5, the first
        // release that closes comes after 0.9 s.
        if (this._showing && Time.time - this._showTime > 0.4f + this.tooltipDelay && Input.GetMouseButtonUp(0)) {
            this.HandleEventClose();
        }
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        this._showing = false;
        this._tooltip.EventClose -= HandleEventClose;
        this._overlay.EventSetup -= HandleEventSetup;
    }

    protected virtual void HandleEventClose() {
        this._showing = false;
        // Clearing _showing and unhooking here keep the click and the tooltip event from both
        // running the close.
        this._tooltip.EventClose -= HandleEventClose;
        this._overlay.Hide();
        this._tooltip.Hide();
        this._display.IsLocked = false;
        GameAudio.instance.PlayDoubleTap();
        // Listeners are told only after the overlay's tween-out finishes.
        this.Invoke("DispatchClosed", this._overlay.tweenOutTime);
    }

    protected override void AlignComponents() {
        base.AlignComponents();
        this._overlay.Resize(this._cameraTutorial);
        this._tooltip.transform.position = this._tooltipStart;
        // Repeats the GUI move from OnCreate from the saved start position.
        this.MoveToGUI(this._tooltip, true);
    }

    protected void DispatchClosed() {
        if (this.EventOverlayClosed != null) {
            this.EventOverlayClosed();
        }

        if (this.destroy) {
            // Adds a further 0.3 s before the object is removed.
            Object.Destroy(this.gameObject, 0.3f);
        }
    }

    public delegate void TutorialOverlayEvent();
}
