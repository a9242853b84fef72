/*
 * Turns each frame's mouse or touch state into signal drags and taps on the game board. Setup must
 * run before Step, which is polled every frame. While the button is held, Step picks a drag origin
 * once per press, highlights the receivers it can connect to, draws the line toward the pointer
 * cut short at blockers, and drives near, invalid and audio feedback from the closest element. On
 * release it connects to the closest connectable receiver in range, or, if nothing was dragged and
 * the pointer barely moved, removes the newest non-Cell signal under the tap. The origin, cleared
 * flag, near receiver and end point persist between frames and are reset at release.
 */
using UnityEngine;

public class GameDisplayInput {

	public event GameDisplayEvent EventSignalDragStart;
	public event GameDisplayEvent EventSignalDragStop;

	private GameDisplay _display;
	private GameEngine _engine;

	public bool mouseDown { get; private set; }

	/// <summary>
	/// The receiver currently shown as the near target; the drawn line snaps to it.
	/// </summary>
	private IReceiver _lastActivated;

	private bool _dragging;
	/// <summary>
	/// Set after an invalid tap, this stops any further origin search until release.
	/// </summary>
	private bool _dragCleared;
	private Vector3 _mouseStart;
	private InputBuffer _mouseBuffer;
	private ITransmitter _dragOrigin;
	/// <summary>
	/// The GUI-space end of the drag line, which may be pulled back to the nearest blocking point.
	/// </summary>
	private Vector3 _dragEndPoint;

	public void Setup(GameDisplay display, GameEngine engine) {
		_display = display;
		_engine = engine;
		_dragging = false;
		_mouseBuffer = new InputBuffer(8);
	}

	public void Destroy() {
		GameAudio.safeInstance.StopSignalDrag();
		GameAudio.safeInstance.StopReceptive();
		GameAudio.safeInstance.StopSignalBlocked();
	}

	public void Step() {

		if (Input.GetMouseButton(0)) {

			//fetch the input position
			Vector2 position = (Input.touchCount > 0) ? Input.touches[0].position : (Vector2)Input.mousePosition;
			// The camera's negated z is the depth passed to ScreenToWorldPoint.
			Vector3 vpos = new Vector3(position.x, position.y, -_display.cameraGame.transform.position.z);

			if (!mouseDown) {
				//mouse / finger down start
				mouseDown = true;
				// Recorded once per press for the tap-distance test at release.
				_mouseStart = vpos;
				_mouseBuffer.Clear();
			}

			_mouseBuffer.Capture(vpos);

			//if we can't draw any signals... don't allow dragging
			if (!_dragCleared && _dragOrigin == null) {
				//start signal drag? 
				Vector3 local = _display.cameraGame.ScreenToWorldPoint(vpos);
				// This search repeats each held frame until an origin is found or the press is
				// cleared. The first listed element within 1 world unit wins, not the nearest one.
				int i = 0;
				int l = 0;
				for (i = 0, l = _engine.elements.Count; i < l; i++) {
					AbstractElement element = _engine.elements[i];
					if (!(element is IReceiver || element is ITransmitter)) {
						continue;
					}
					// This is null for receive-only elements, so tapping one takes the invalid
					// branch below.
					ITransmitter transmitter = element as ITransmitter;
					if (Vector2.Distance(element.transform.position, local) < 1.0f) {
						//set the drag origin - which exists as a transmitter yes? (cell/cytoskeleton/antibody)
						_dragOrigin = transmitter;
						// An element is rejected if it is not a transmitter, has no information or
						// has signals disabled. For the last two cases _dragOrigin stays set,
						// which blocks further searching until release.
						if (_dragOrigin == null || _dragOrigin.informationAvailable == 0 || (!transmitter.HasSignalsEnabled)) {
							element.GetComponent<AbstractElementDisplay>().Shake();
							_display.prompts.LogInvalidTap(element);
							_dragCleared = true;
							GameAudio.instance.PlayNegative();
						} else {
							//setup the draw line and centre rotate
							_dragOrigin.SetActivated(true);
							_display.signalDrawLine.Setup(transmitter);
						}
						// Highlights the origin and every receiver that can connect to it; rindex
						// numbers only the available receivers.
						if (_dragOrigin != null && _dragOrigin.HasSignalsEnabled && _dragOrigin.informationAvailable > 0) {
							int ll = _engine.elements.Count;
							int rindex = 0;
							for (int k = 0; k < ll; k++) {
								AbstractElement otherElement = _engine.elements[k];
								AbstractElementDisplay dis = otherElement.GetComponent<AbstractElementDisplay>();
								if (dis != null) {
									//show as available for miniland
									bool available = (otherElement == (AbstractElement)_dragOrigin) || (_dragOrigin.informationAvailable > 0 && otherElement is IReceiver && _engine.CanConnect(_dragOrigin, otherElement as IReceiver));
									dis.ToggleAvailable(true, available, rindex);
									if (available && otherElement is IReceiver) {
										rindex++;
									}
								}
							}
							//start timbre
							if (!_dragCleared) {
								GameAudio.instance.PlayConnectionTimbre(_dragOrigin, false);
							}
						}
						// Only the first element within range is considered.
						break;
					}
				}
			}
			//has the drag been cleared to avoid missfires and available signal?
			if (_dragOrigin != null && !_dragCleared && _dragOrigin.informationAvailable > 0) {
				//start
				if (!_dragging) {
					StartSignalDrag();
				}
				//continue
				Vector3 p = _dragOrigin.transform.position;
				Vector3 from = _display.GetGUIPosition(p, false);
				Vector3 fromDist = from;
				// Both ends sit at z = 3 in GUI space.
				Vector3 to = _display.cameraGameGUI.ScreenToWorldPoint(position);
				fromDist.z = 3f;
				to.z = 3f;

				_dragEndPoint = to;

				//test for blocks along the way - signals / iso obstructions like dna and organelles
				bool signalBlocked, elementBlocked;
				signalBlocked = elementBlocked = false;
				// This may pull _dragEndPoint back to the closest signal block or element
				// collider.
				TestForLineBlocks(fromDist, to, out signalBlocked, out elementBlocked);

				Vector3 gp = _display.GetGamePosition(_dragEndPoint);
				_display.particleBlockSpark.gameObject.SetActive(signalBlocked);
				_display.particleBlockSpark.position = gp;

				//test the elements, things in the way of drags for valid / invalid connections using the drag end point (or blocked point)
				int j = 0;
				int el = _engine.elements.Count;
				AbstractElement active = null;
				float minDist = float.MaxValue;
				// Finds the closest transmitter or receiver, other than the origin, to the end
				// point, with no distance limit.
				for (; j < el; j++) {
					AbstractElement element = _engine.elements[j];
					if (element == (AbstractElement)_dragOrigin || (!(element is ITransmitter) && !(element is IReceiver))) {
						continue;
					}
					float dist = Vector2.Distance(_display.GetGUIPosition(element.transform.position, false), _dragEndPoint);
					if (dist < minDist) {
						minDist = dist;
						active = element;
					}
				}

				Vector3 rspoint = _lastActivated != null ? _display.GetGUIPosition(_lastActivated.transform.position, false) : _dragEndPoint;
				Vector3 connectedAt = _display.signalDrawLine.Draw(fromDist, rspoint, GameDefs.GetColorForGroup(_dragOrigin.transmitterGroup), _lastActivated != null, false);

				// The drag sound plays only once the line is longer than the halo radius.
				if (_display.signalDrawLine.length > _display.GetGUILength(GameDefs.kHaloRadiusW)) {
					GameAudio.instance.PlaySignalDrag(_dragOrigin.transmitterGroup, _display.signalDrawLine.length);
				} else {
					GameAudio.instance.StopSignalDrag();
				}

				if (active != null) {
					IReceiver r = active as IReceiver;
					//is an receiver? test for conencted state
					bool connected = (r != null && _engine.CanConnect(_dragOrigin, r));

					//cache local vars
					AbstractElementDisplay disp = active.transform.GetComponent<AbstractElementDisplay>();
					float goalRadius = _display.GetGUILength(disp.dropRadius);

					if (r != null) {
						//approach for receiver of active transmitter
						float range = _display.GetGUILength(disp.dropRadius + 0.01f);
						// Near state begins when the closest receiver is connectable and within
						// its drop radius plus 0.01. It ends when that same receiver moves out of
						// range, or when a different receiver fails the test.
						if (r != _lastActivated && minDist <= range && connected) {
							StartSignalNear(r);
							_display.prompts.LogValidConnection(_dragOrigin as AbstractElement, active, _dragEndPoint, goalRadius);
						} else if ((r == _lastActivated && minDist > range) || (r != _lastActivated)) {
							StopSignalNear();
						}
					}

					// A nearest element that is only a transmitter leaves connected false, so it
					// is always logged as invalid.
					if (!connected) {
						//invalid connection log (done last to draw on top of valid / activated)
						_display.prompts.LogInvalidConnection(_dragOrigin as AbstractElement, active, _dragEndPoint, goalRadius);
					}

					GameAudio.instance.PlayReceptive(minDist, goalRadius, Time.deltaTime, connected, _engine.level.worldID);

				}

				//signal blocked sound for blocks with no reciver nearby?
				if (signalBlocked && !elementBlocked && _lastActivated == null) {
					GameAudio.instance.PlaySignalBlocked();
				} else {
					GameAudio.instance.StopSignalBlocked();
				}

				//move the particles
				Transform to2 = _lastActivated != null ? _lastActivated.transform : Vector2.Distance(from, _dragEndPoint) < _display.GetGUILength(GameDefs.kHaloRadiusW) ? _dragOrigin.transform : null;
				_display.signalDrawLine.particlesDrag.MoveTo(to2 != null ? _display.GetGUIPosition(to2.transform.position, false) : connectedAt, to2, _dragOrigin, _lastActivated);


			}//ENDIF FOR VALID DRAG ORIGIN -available signal

			//toggle particle trails to active state for valid drags
			_display.signalDrawLine.particlesDrag.ToggleActive(!_dragCleared && _dragOrigin != null && _dragOrigin.informationAvailable > 0);


		} else if (mouseDown) {
			//mouse up
			if (_dragOrigin != null) {
				IReceiver connected = null;
				if (_dragOrigin.informationAvailable > 0) {
					Vector3 gp = _dragEndPoint;
					float minDist = float.MaxValue;
					for (int i = 0, l = _engine.receivers.Count; i < l; i++) {
						IReceiver rr = _engine.receivers[i];

						Vector3 rgp = _display.GetGUIPosition(rr.transform.position, false);
						// Allows 1 GUI unit beyond the drop radius; the closest connectable
						// receiver wins.
						float sizeRadius = _display.GetGUILength(rr.transform.GetComponent<AbstractElementDisplay>().dropRadius) + 1f;
						float dist = Vector2.Distance(rgp, gp);

						if (dist <= sizeRadius && dist < minDist && _engine.CanConnect(_dragOrigin, rr)) {
							minDist = dist;
							connected = rr;
						}
					}

					if (connected != null) {
						_display.DisablePrewarm();

						_engine.CreateSignal(_dragOrigin, connected);
						GameAudio.instance.PlayConnectionTimbre(null, true);
					}
				}
				_dragOrigin.SetActivated(false);
				// The line is told whether a connection was made.
				_display.signalDrawLine.Stop(connected != null);
			} else if (Vector2.Distance(_mouseStart, _mouseBuffer.current) < 10 * ApplicationController.scale) {
				//test for signal at point and remove if so
				Signal signal = null;
				// A tap is a release under 10 × scale pixels from the press start. Among the hit
				// non-Cell signals, the one with the largest creationTime is removed.
				float maxCreation = float.MinValue;
				Vector3 gpos = _display.cameraGame.ScreenToWorldPoint(_mouseBuffer.current);
				for (int i = 0, l = _engine.signals.Count; i < l; i++) {
					Signal s = _engine.signals[i];
					if (s.type != SignalType.Cell && s.HitTestPoint(gpos) && s.creationTime > maxCreation) {
						signal = s;
						maxCreation = signal.creationTime;
					}
				}
				if (signal != null) {
					_display.DisablePrewarm();
					_engine.RemoveSignal(signal);
				}

			}//ENDIF FOR NO DRAG

			// This cleanup runs on every release, whichever branch ran, and clearing _dragCleared
			// lets the next press search again.
			StopSignalDrag();
			_display.signalDrawLine.particlesDrag.ToggleActive(false);
			_dragCleared = false;
			mouseDown = false;
			_dragOrigin = null;

		}

	}

	///////
	//SIGNAL CONNECTION AREAS
	//

	private void StartSignalDrag() {
		// The guard makes the start event fire once per drag.
		if (_dragging) {
			return;
		}
		_dragging = true;
		if (EventSignalDragStart != null) {
			EventSignalDragStart(_display);
		}
	}

	/// <summary>
	/// Highlights and sounds are reset even when no drag started, such as after an invalid tap; the
	/// stop event fires only for a real drag.
	/// </summary>
	private void StopSignalDrag() {
		//kill displayed areas
		for (int i = 0, l = _engine.elements.Count; i < l; i++) {
			AbstractElement e = _engine.elements[i];
			AbstractElementDisplay dis = e.GetComponent<AbstractElementDisplay>();
			if (dis != null) {
				dis.ToggleAvailable(false, true);
			}
		}
		GameAudio.instance.StopSignalDrag();
		GameAudio.instance.StopReceptive();
		GameAudio.instance.StopSignalBlocked();

		if (!_dragging) {
			return;
		}
		_dragging = false;
		_display.particleBlockSpark.gameObject.SetActive(false);
		StopSignalNear();
		if (EventSignalDragStop != null) {
			EventSignalDragStop(_display);
		}
	}

	private void StartSignalNear(IReceiver rt) {
		// Clearing first keeps at most one receiver in the near state.
		StopSignalNear();
		rt.transform.GetComponent<AbstractElementDisplay>().ToggleSignalNear(true, _dragOrigin);
		_lastActivated = rt;
		_display.ShowSignalLoops(rt, _dragOrigin, true);
	}

	private void StopSignalNear() {
		if (_lastActivated != null) {
			_lastActivated.transform.GetComponent<AbstractElementDisplay>().ToggleSignalNear(false, _dragOrigin);
			_display.ShowSignalLoops(_lastActivated, _dragOrigin, false);
		}
		_lastActivated = null;
	}

	/// <summary>
	/// Finds the blocking point closest to the origin across all signal blocks, then tests element
	/// colliders from the origin up to that point.
	/// </summary>
	private bool TestForLineBlocks(Vector3 from, Vector3 to, out bool signalBlocked, out bool elementBlocked) {

		signalBlocked = false;
		float minDist = float.MaxValue;
		for (int i = 0, l = _engine.signalBlocks.Count; i < l; i++) {
			ISignalBlock sb = _engine.signalBlocks[i];
			Vector3 point;
			bool isBlocked = sb.TestBlock(_dragOrigin.transmitterGroup, from, to, out point, _display);
			if (isBlocked) {
				float dist = Vector2.Distance(from, point);
				if (dist < minDist) {
					_dragEndPoint = point;
					minDist = dist;
					signalBlocked = true;
				}
			}
		}

		// _dragEndPoint is passed by value as the segment end and by ref so it can be shortened
		// again.
		elementBlocked = TestForBlockers(_dragEndPoint, ref _dragEndPoint, true);
		return elementBlocked || signalBlocked;
	}

	//test for blockers
	private bool TestForBlockers(Vector3 endPoint, ref Vector3 obstructionPoint, bool receiving) {

		// Starts from the origin's GUI position. Each closer hit shortens the tested segment, so
		// the nearest obstruction wins; the origin and signal blocks are ignored.
		Vector3 from = _display.GetGUIPosition(_dragOrigin.transform.position, false);
		Vector3 obstructed = Vector3.zero;
		float distance = Vector2.Distance(from, endPoint);
		bool isBlocked = false;

		for (int i = 0, l = _engine.elements.Count; i < l; i++) {
			AbstractElement element = _engine.elements[i];
			if (((element as ITransmitter) != _dragOrigin) && !(element is ISignalBlock)) {
				IElementCollider collider = element.display.elementCollider;
				if (collider != null && collider.HitTestLine(from, endPoint, ref obstructed, receiving)) {
					float cdist = Vector2.Distance(obstructed, from);
					if (cdist < distance) {
						endPoint = obstructed;
						obstructionPoint = obstructed;
						isBlocked = true;
						distance = cdist;
					}
				}
			}
		}

		return isBlocked;


	}

}
