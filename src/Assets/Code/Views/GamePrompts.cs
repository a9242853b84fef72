/*
 * Shows a timed tutorial tooltip next to a game element after the player repeats one mistake three
 * times. LogInvalidTap and LogInvalidConnection pick one counter and one copy ID from the
 * element's type and the signal state. ShowMessage bumps that counter and, on the third hit,
 * places, fills and shows the tooltip. LogValidConnection lowers the drag counters, so correct
 * moves wear down earlier mistakes. The _showing flag blocks new prompts until the hide sequence
 * or a tap clears it, and Setup must supply the display before any connection is logged or a
 * prompt is shown.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System;
using System.Linq;

public class GamePrompts : MonoBehaviour {
	/// <summary>
	/// Seconds the tooltip stays up before its half-second hide starts.
	/// </summary>
	public float tooltipShowTime = 4f;
	/// <summary>
	/// How many repeats of one mistake trigger its prompt; the counter then goes back to zero.
	/// </summary>
	private const int kTapTarget = 3;

	private TutorialToolip _tooltip;
	private GameDisplay _display;
	/// <summary>
	/// Set from Show until HandleHideComplete runs or the tooltip is tapped; while set, every Log
	/// method returns at once.
	/// </summary>
	private bool _showing;
	/// <summary>
	/// The element the current drag was last judged over, so holding a drag over one element counts
	/// as one mistake, not one per call.
	/// </summary>
	private AbstractElement _lastDragTarget;

	/// <summary>
	/// Mistake counters, one per message, each counting up to kTapTarget.
	/// </summary>
	private int _promptTransmitterTap;
	private int _promptTransceiverTap;
	private int _promptBroadcastTap;
	private int _promptReceiverTap;
	private int _promptCellTap;
	private int _promptBoosterTap;

	private int _promptReceiverDrag;
	private int _promptRepeaterDrag;
	private int _promptTransmitterDrag;
	private int _promptTransceiverDrag;
	private int _promptSignalExists;
	private int _promptSignalExistsBroadcast;
	private int _promptSignalTypes;
	private int _promptSignalTypesSwapper;
	private int _promptSignalTypesSwapper2;

	protected void Awake ()
	{
		_tooltip = transform.FindChild ("TutorialTooltip").GetComponent<TutorialToolip> ();
		_tooltip.hasSound = true;

		_promptTransmitterTap = 0;
		_promptTransceiverTap = 0;
		_promptReceiverTap = 0;
		_promptBroadcastTap = 0;
		_promptCellTap = 0;
		_promptBoosterTap = 0;

		_promptReceiverDrag = 0;
		_promptRepeaterDrag = 0;
		_promptTransmitterDrag = 0;
		_promptTransceiverDrag = 0;
		_promptSignalExists = 0;
		_promptSignalExistsBroadcast = 0;
		_promptSignalTypes = 0;
		_promptSignalTypesSwapper = 0;
		_promptSignalTypesSwapper2 = 0;
	}

	protected void Start ()
	{
		// Turns the fill sprite into a tap target with empty sprite names and unit scale, so
		// pressing it closes the tooltip early without changing its look; the BoxCollider gives
		// the press something to hit.
		tk2dButton button = _tooltip.spriteFill.gameObject.AddComponent<tk2dButton> ();
		button.viewCamera = Camera.main;
		button.targetScale = 1f;
		button.buttonDownSprite = string.Empty;
		button.buttonUpSprite = string.Empty;
		button.buttonPressedSprite = string.Empty;
		button.ButtonPressedEvent += HandleTooltipPressed;
		_tooltip.spriteFill.gameObject.AddComponent<BoxCollider> ();

		_tooltip.gameObject.SetActive (false);
	}

	public void Setup (GameDisplay display)
	{
		_display = display;
	}

	public void LogInvalidTap (AbstractElement target)
	{
		if (_showing)
		{
			return;
		}

		// The first matching type wins, and an element of none of these types raises no prompt.
		if (target is Transmitter)
		{
			ShowMessage (target, "promptTransmitterTap", ref _promptTransmitterTap);
		}
		else if (target is Transceiver || target is SwapperTransmitter)
		{
			ShowMessage (target, "promptTransceiverTap", ref _promptTransceiverTap);
		}
		else if (target is Receiver)
		{
			ShowMessage (target, "promptReceiverTap", ref _promptReceiverTap);
		}
		else if (target is RadialTransmitter)
		{
			ShowMessage (target, "promptBroadcastTap", ref _promptBroadcastTap);
		}
		else if (target is CellTransmitter)
		{
			ShowMessage (target, "promptCellTap", ref _promptCellTap);
		}
		else if (target is SignalBooster)
		{
			ShowMessage (target, "promptRepeaterTap", ref _promptBoosterTap);
		}
	}

	public void LogInvalidConnection (AbstractElement from, AbstractElement to, Vector3 dragEndPoint, float dropRadius)
	{
		if (_showing)
		{
			return;
		}

		// The target's GUI position is compared with where the drag ended; the 1% slack keeps a
		// point right on the radius counting as over the target.
		Vector3 current = _display.GetGUIPosition (to.transform.position, false);

		if (Vector2.Distance (dragEndPoint, current) <= (dropRadius * 1.01f))
		{
			// Only the first call for a new target counts; staying over it does nothing until the
			// drag leaves the radius and clears _lastDragTarget.
			if (_lastDragTarget != to)
			{
				ITransmitter f = from as ITransmitter;
				IReceiver r = to as IReceiver;
				// True only when the source can send and the target can receive, the one case
				// where their groups can be compared.
				bool fr = (f != null) && (r != null);

				if (to is Transmitter)
				{
					ShowMessage (to, "promptTransmitterDrag", ref _promptTransmitterDrag);
				}
				else if (_display.engine.HasSignal (from as ITransmitter, to as IReceiver))
				{
					if (to is RadialTransmitter)
					{
						ShowMessage (to, "promptSignalExistsBroadcast", ref _promptSignalExistsBroadcast, GetComponentName (from));
					}
					else
					{
						ShowMessage (to, "promptSignalExists", ref _promptSignalExists);
					}
				}
				else if (to is SwapperTransmitter && fr && !(to as SwapperTransmitter).IsGroupSet)
				{
					SwapperTransmitter swapper = to as SwapperTransmitter;
					ShowMessage (to, "promptSignalTypesSwapper2", ref _promptSignalTypesSwapper2, swapper.swapGroup1.ToString().ToLower(), swapper.swapGroup2.ToString().ToLower());
				}
				else if (fr && f.transmitterGroup != r.receiverGroup)
				{
					if (to is SwapperTransmitter)
					{
						SwapperTransmitter swapper = to as SwapperTransmitter;
						ShowMessage (to, "promptSignalTypesSwapper", ref _promptSignalTypesSwapper, swapper.receiverGroup.ToString().ToLower());
					}
					else
					{
						ShowMessage (to, "promptSignalTypes", ref _promptSignalTypes, GetComponentName (to));
					}
				}
				else if (to is SignalBooster)
				{
					ShowMessage (to, "promptRepeaterDrag", ref _promptRepeaterDrag);
				}
				else if (to is Receiver)
				{
					ShowMessage (to, "promptReceiverDrag", ref _promptReceiverDrag);
				}
				else if (to is Transceiver)
				{
					ShowMessage (to, "promptTransceiverDrag", ref _promptTransceiverDrag);
				}

				// Recorded even when no branch matched, so the same target is not judged again on
				// the next call.
				_lastDragTarget = to;
			}
		}
		else
		{
			_lastDragTarget = null;
		}
	}

	public void LogValidConnection (AbstractElement from, AbstractElement to, Vector3 dragEndPoint, float dropRadius)
	{
		// Skips any target already judged in this drag, including one just flagged as invalid.
		if (_showing || to == _lastDragTarget)
		{
			return;
		}

		Vector3 current = _display.GetGUIPosition (to.transform.position, false);

		if (Vector2.Distance (dragEndPoint, current) <= (dropRadius * 1.01f))
		{
			if (_lastDragTarget != to)
			{
				_lastDragTarget = to;
				// Each correct connection lowers every drag counter by one, not just the one for
				// this target; tap counters are left alone.
				HandleValid (ref _promptReceiverDrag);
				HandleValid (ref _promptRepeaterDrag);
				HandleValid (ref _promptTransmitterDrag);
				HandleValid (ref _promptTransceiverDrag);
				HandleValid (ref _promptSignalExists);
				HandleValid (ref _promptSignalExistsBroadcast);
				HandleValid (ref _promptSignalTypes);
				HandleValid (ref _promptSignalTypesSwapper);
				HandleValid (ref _promptSignalTypesSwapper2);
			}
		}
	}

	private void HandleValid (ref int countTarget)
	{
		countTarget--;
		// Floor at zero, so a run of correct moves cannot bank credit against later mistakes.
		if (countTarget < 0)
		{
			countTarget = 0;
		}
	}

	private void ShowMessage (AbstractElement target, string copyID, ref int countTarget, string st1 = null, string st2 = null)
	{
		// Example: a third invalid tap on a Receiver takes _promptReceiverTap from 2 to 3, matches
		// kTapTarget, resets it to 0 and shows the prompt; the first two taps only count.
		countTarget++;
		if (countTarget == kTapTarget)
		{
			countTarget = 0;

			_showing = true;

			TutorialToolip.Align align = TutorialToolip.Align.Top;
			// The camera's world rect, inset by 150 on each side horizontally and 60 vertically,
			// is the area the tooltip must land in.
			Rect camRect = UtilsCamera.GetCameraWorldRect (Camera.main);
			camRect.x += 150;
			camRect.y += 60;
			camRect.width -= 300;
			camRect.height -= 120;

			Vector3 world = _display.GetGUIPosition (target.transform.position, true);
			float tooltipOffset = _display.GetGUILength (GameDefs.kHaloRadiusW, true);

			// Tries Top, Bottom, Right, Left in turn, testing a point two halo radii above or
			// below or three to the side, and falls back to Top when none fits.
			Vector3 tooltipContainsCheck = world + new Vector3 (0, tooltipOffset * 2, 0);
			if (!camRect.Contains (tooltipContainsCheck))
			{
				align = TutorialToolip.Align.Bottom;
				tooltipContainsCheck = world - new Vector3 (0, tooltipOffset * 2, 0);
				if (!camRect.Contains (tooltipContainsCheck))
				{
					align = TutorialToolip.Align.Right;
					tooltipContainsCheck = world + new Vector3 (tooltipOffset * 3, 0, 0);
					if (!camRect.Contains (tooltipContainsCheck))
					{
						align = TutorialToolip.Align.Left;
						tooltipContainsCheck = world - new Vector3 (tooltipOffset * 3, 0, 0);
						if (!camRect.Contains (tooltipContainsCheck))
						{
							align = TutorialToolip.Align.Top;
						}
					}
				}
			}

			// The tooltip is placed 0.8 halo radii from the element on the chosen side and snapped
			// to whole pixels.
			switch (align)
			{
			case TutorialToolip.Align.Top:
				tooltipContainsCheck = world + new Vector3 (0, tooltipOffset * 0.8f, 0);
				break;

			case TutorialToolip.Align.Bottom:
				tooltipContainsCheck = world - new Vector3 (0, tooltipOffset * 0.8f, 0);
				break;

			case TutorialToolip.Align.Left:
				tooltipContainsCheck = world - new Vector3 (tooltipOffset * 0.8f, 0, 0);
				break;

			case TutorialToolip.Align.Right:
				tooltipContainsCheck = world + new Vector3 (tooltipOffset * 0.8f, 0, 0);
				break;
			}

			_tooltip.transform.position = tooltipContainsCheck.SnapToPixel ();
			_tooltip.align = align;
			// The copy is a format string; st1 and st2 fill {0} and {1}.
			_tooltip.SetupBody (string.Format (CopyController.GetCopy (copyID), st1, st2));
			// A tap on the previous tooltip clears _showing before its deactivate fires;
			// cancelling that pending call keeps it from hiding this new tooltip.
			CancelInvoke ("HandleHideComplete");
			_tooltip.Show ();

			// HandleShowComplete starts the hide; HandleHideComplete then deactivates the object
			// and clears _showing 0.5 seconds later.
			Invoke ("HandleShowComplete", tooltipShowTime);
		}
	}

	private void HandleShowComplete ()
	{
		_tooltip.Hide ();
		Invoke ("HandleHideComplete", 0.5f);
	}

	private void HandleHideComplete ()
	{
		_tooltip.gameObject.SetActive (false);
		_showing = false;
	}

	private void HandleTooltipPressed (tk2dButton source)
	{
		if (_showing)
		{
			// Clearing _showing here lets a new prompt start during the half-second hide, and
			// cancelling the timer keeps the hide from running twice.
			_showing = false;
			CancelInvoke ("HandleShowComplete");
			HandleShowComplete ();
		}
	}

	/// <summary>
	/// Lower-case word the copy inserts for an element, in the same type order as LogInvalidTap,
	/// with "component" for any other type.
	/// </summary>
	private string GetComponentName (AbstractElement element)
	{
		if (element is Transmitter)
			return "transmitter";

		if (element is Transceiver || element is SwapperTransmitter)
			return "transceiver";

		if (element is Receiver)
			return "receiver";

		if (element is CellTransmitter)
			return "base station";

		if (element is RadialTransmitter)
			return "antenna";

		if (element is SignalBooster)
			return "repeater";

		return "component";
	}
}
