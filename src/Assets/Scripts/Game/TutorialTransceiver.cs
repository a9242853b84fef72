/*
 * Runs a two-step tutorial on top of TutorialWithOverlay: closing the base tooltip fades its mask
 * and, after the overlay's tween time, shows a second tooltip and mask at the GUI help button.
 * Arrows guide the player: arrow1 until a Transmitter-to-Transceiver signal appears, then arrow2,
 * and back to arrow1 when a signal is removed. Dragging fades the current arrow out, and releasing
 * fades it back in until a Transceiver-to-Receiver signal marks completion. In stage 2 a click or
 * the second tooltip's button hides everything, unlocks the display and dispatches closed.
 */
using UnityEngine;
using Holoville.HOTween;

public class TutorialTransceiver : TutorialWithOverlay
{
	/// <summary>
	/// Copy IDs passed to the second tooltip's Setup.
	/// </summary>
	public string tooltip2HeaderID;
	public string tooltip2BodyID;
	
	private TutorialToolip _tooltip2;
	
	private tk2dBaseSprite _mask1;
	private tk2dBaseSprite _mask2;
	/// <summary>
	/// The second mask's scale, read before the mask is hidden and handed to ShowMask later.
	/// </summary>
	private Vector3 _scale2;
	private bool _stage2;
	private bool _stage3;
	private bool _completed;
	private tk2dSprite _arrow1;
	private tk2dSprite _arrow2;
	
	private OverlayGameGUI _gui;
	
	protected override void OnCreate()
	{
		base.OnCreate();
		
		// The first TutorialToolip found under this object becomes the second tooltip. It is
		// deactivated right after Setup, and Show runs the layout again when it appears.
		_tooltip2 = GetComponentInChildren<TutorialToolip>();
		_tooltip2.EventClose += HandleEventClose2;
		_tooltip2.Setup(tooltip2HeaderID, tooltip2BodyID);
		_tooltip2.gameObject.SetActive(false);
		// Set after Setup because only Show reads it.
		_tooltip2.hasSound = true;
		
		_mask1 = _overlay.maskContainer.FindChild("SpriteMask").GetComponent<tk2dBaseSprite>();
		_mask2 = _overlay.maskContainer.FindChild("SpriteMask2").GetComponent<tk2dBaseSprite>();
		_scale2 = _mask2.transform.localScale;
		
		_arrow1 = transform.FindChild("SpriteArrow1").GetComponent<tk2dSprite>();
		_arrow2 = transform.FindChild("SpriteArrow2").GetComponent<tk2dSprite>();
		_arrow2.gameObject.SetActive(false);
		
		_tooltip2.gameObject.SetActive(false);
		_mask2.gameObject.SetActive(false);
		
		_gui = GameObject.FindObjectOfType<OverlayGameGUI>();
		MoveToGUI(_tooltip2, true);

		// The help button's position is converted from the front GUI camera through screen space
		// into overlay camera space, keeping the mask's own z. The tooltip goes 20 world units
		// below the button. AlignComponents repeats this.
		Vector3 p = _gui.buttonHelp.transform.position;
		Vector3 cp = _display.cameraGameGUIFront.WorldToScreenPoint(p);
		Vector3 wp = _overlay.overlayCamera.ScreenToWorldPoint(cp);
		_mask2.transform.position = wp.SetZ(_mask2.transform.position.z);
		_tooltip2.transform.position = p - new Vector3(0, 20, 0);
		
		// Removed again in OnDestroy.
		_engine.EventSignalCreated += HandleEventSignalCreated;
		_engine.EventSignalRemoved += HandleEventSignalRemoved;
        _display.input.EventSignalDragStart += HandleEventSignalDragStart;
        _display.input.EventSignalDragStop += HandleEventSignalDragStop;
	}

    protected override void OnDestroy()
    {
        base.OnDestroy();
        _engine.EventSignalCreated -= HandleEventSignalCreated;
        _engine.EventSignalRemoved -= HandleEventSignalRemoved;
        _display.input.EventSignalDragStart -= HandleEventSignalDragStart;
        _display.input.EventSignalDragStop -= HandleEventSignalDragStop;
        _tooltip2.EventClose -= HandleEventClose2;
    }

	private void HandleEventSignalRemoved(GameEngine sender, Signal signal)
	{
		_stage3 = false;
		_arrow1.gameObject.SetActive(true);
		_arrow2.gameObject.SetActive(false);
		
		// Arrow1 starts invisible and fades in over 0.3 s. Kill first stops any earlier tween on
		// it so the two cannot fight.
		_arrow1.color = _arrow1.color.SetAlpha(0);
		HOTween.Kill(_arrow1);
		HOTween.To (_arrow1, 0.3f, new TweenParms().Prop("color", _arrow1.color.SetAlpha(1)).Ease(EaseType.EaseOutQuad));
	}

    private void HandleEventSignalDragStart(GameDisplay sender)
    {
        // Acts on the arrow of the current stage.
        tk2dSprite s = _stage3 ? _arrow2 : _arrow1;
        HOTween.Kill(s);
        HOTween.To(s, 0.3f, new TweenParms().Prop("color", s.color.SetAlpha(0)).Ease(EaseType.EaseInQuad));
    }

    private void HandleEventSignalDragStop(GameDisplay sender)
    {
        // Once completed, the arrow stays faded after a drag.
        if (_completed) return;

        tk2dSprite s = _stage3 ? _arrow2 : _arrow1;
        HOTween.Kill(s);
        HOTween.To(s, 0.3f, new TweenParms().Prop("color", s.color.SetAlpha(1)).Ease(EaseType.EaseOutQuad));
    }
	
	private void HandleEventSignalCreated(GameEngine sender, Signal signal)
	{
		if(signal.from is Transmitter && signal.to is Transceiver)
		{
			_stage3 = true;
			_arrow1.gameObject.SetActive(false);
			_arrow2.gameObject.SetActive(true);
			
			_arrow2.color = _arrow2.color.SetAlpha(0);
			HOTween.Kill(_arrow2);
			HOTween.To (_arrow2, 0.3f, new TweenParms().Prop("color", _arrow2.color.SetAlpha(1)).Ease(EaseType.EaseOutQuad));
		}
		else if(signal.from is Transceiver && signal.to is Receiver)
		{
			_completed = true;
		}
	}
	
	/// <summary>
	/// Stage 2 replaces the base Update. Mouse releases within 0.5 s of _showTime, set when stage 2
	/// begins, are ignored.
	/// </summary>
	protected void Update()
	{
		if(_stage2)
		{
			if(_showing && Time.time - _showTime > 0.5f && Input.GetMouseButtonUp(0))
			{
				HandleEventClose2();
			}
		}
		else
		{
			base.Update();
		}
	}

	protected override void AlignComponents()
	{
		base.AlignComponents();
		
		if(_tooltip2 != null)
		{
			Vector3 p = _gui.buttonHelp.transform.position;
			Vector3 cp = _display.cameraGameGUIFront.WorldToScreenPoint(p);
			Vector3 wp = _overlay.overlayCamera.ScreenToWorldPoint(cp);
			_mask2.transform.position = wp.SetZ(_mask2.transform.position.z);

			_tooltip2.transform.position = p - new Vector3(0, 20, 0);
		}
	}
	
	protected override void HandleEventClose()
	{
		// Unsubscribes first so a second press cannot run this again.
		_tooltip.EventClose -= HandleEventClose;
		_tooltip.Hide();
		
		HOTween.Kill(_mask1);
		HOTween.To (_mask1, 0.5f, new TweenParms().Prop("color", _mask1.color.SetAlpha(0)).Ease(EaseType.EaseInQuad));
		
		_stage2 = true;
		_showTime = Time.time;
		
		GameAudio.instance.PlayDoubleTap();
		
		// The second tooltip waits until the overlay has tweened out, plus 0.1 s.
		Invoke("ShowNext", _overlay.tweenOutTime + 0.1f);
	}
	
	private void ShowNext()
	{
		_tooltip2.gameObject.SetActive(true);
		_tooltip2.Show();
		_mask2.gameObject.SetActive(true);
		_overlay.ShowMask(_mask2.transform, _scale2);
	}
	
	protected void HandleEventClose2()
	{
		_tooltip2.EventClose -= HandleEventClose2;
		
		_showing = false;
		_overlay.Hide();
		
		_tooltip2.Hide();
		
		_display.IsLocked = false;
		
		GameAudio.instance.PlayDoubleTap();
		
		// DispatchClosed waits for the overlay's tween-out time.
		Invoke("DispatchClosed", _overlay.tweenOutTime);
	}
}
