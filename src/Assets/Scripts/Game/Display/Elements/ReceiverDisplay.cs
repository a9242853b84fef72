/*
 * Renders a receiver: Awake spawns a glow, a halo, a needs-information particle effect and
 * completion particles, while SetupDisplay adds a cube model chosen by the receiver's information
 * target and colours everything by receiver group. UpdateDisplay reads informationReceived, fills
 * the cubes, plays fill-up audio on increases and toggles the halo, completion and needs-info
 * effects against the target. Because _cubes only exists after SetupDisplay, Shake,
 * ToggleSignalNear, ToggleAvailable and a resized UpdatePosition depend on it having run.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Receiver))]
[ExecuteInEditMode]
public class ReceiverDisplay : AbstractElementDisplay {
	private Receiver _receiver;
	private ReceiverCubes _cubes;


	// FX
	private GlowActive _glowActive;
	private HaloDisplay _halo;
	private ParticleInfoNeeded _fxNeedsInfo;
	private ParticlesComplete _fxComplete;

	private bool _scaled = false;

	protected void Awake() {
		_lastAmount = 0;

		_receiver = GetComponent<Receiver>();

		_glowActive = GetResource<GlowActive>("Prefabs/Game/Display/PrefabFXActiveGlow");
		_glowActive.transform.parent = transform;
		_glowActive.transform.localPosition = Vector3.zero;

		_halo = GetResource<HaloDisplay>("Prefabs/Game/Display/PrefabHalo");
		_halo.transform.parent = transform;
		_halo.transform.localPosition = Vector3.zero;

		_fxNeedsInfo = GetResource<ParticleInfoNeeded>("Prefabs/Game/Display/PrefabFXInfoNeededParticles");
		_fxNeedsInfo.transform.parent = transform;
		_fxNeedsInfo.transform.localPosition = Vector3.zero;

		_fxComplete = GetResource<ParticlesComplete>("Prefabs/Game/Display/PrefabFXCompleteCube");
		_fxComplete.transform.parent = transform;
	}

	public override void Shake() {
		_cubes.Shake();
	}

	public override bool HitTestLine(Vector3 start, Vector3 end, ref Vector3 hitPoint, bool receiving) {
		// hitPoint is preset to start so it holds a defined value before the ref call.
		hitPoint = start;
		
		float l = _display.GetGUILength(GameDefs.kHaloRadiusSquareW);
		// The hit area is an axis-aligned square around the GUI position with half side l·√2/2;
		// e.g. l = 100 gives a half side of about 70.7.
		l = Mathf.Sqrt(l*l + l*l) * 0.5f;
		Vector3 p = _display.GetGUIPosition(transform.position, false);
		
		Vector3 v0, v1, v2, v3;
		v0 = new Vector3(p.x - l, p.y - l, p.z);
		v1 = new Vector3(p.x + l, p.y - l, p.z);
		v2 = new Vector3(p.x - l, p.y + l, p.z);
		v3 = new Vector3(p.x + l, p.y + l, p.z);
		
		// The polygon is a list of edge pairs (v0-v1, v1-v3, v3-v2, v2-v0), so each corner appears
		// twice.
		var poly = new System.Collections.Generic.List<Vector3>();
		poly.Add(v0);
		poly.Add(v1);
		poly.Add(v1);
		poly.Add(v3);
		poly.Add(v3);
		poly.Add(v2);
		poly.Add(v2);
		poly.Add(v0);
		return UtilsMath.PolygonIntersection(start, end, poly, ref hitPoint);
	}

	public override void ToggleSignalNear(bool isNear, ITransmitter transmitter) {
		_glowActive.ToggleActive(isNear);
		_cubes.ToggleActivated(isNear);
	}

	public override void ToggleAvailable(bool on, bool available, int index) {
		_halo.ToggleAvailable(available);
		_cubes.ToggleAvailable(available);
	}

	public override void PlayComplete() {
		_fxComplete.Play(GameDefs.GetColorForGroup(_receiver.receiverGroup, 1f));
	}

	public override void UpdatePosition(bool resized = false) {
		// The glow uses the active GUI position, snapped and set to z 4; both particle effects use
		// the standard position unsnapped.
		Vector3 active = gameDisplay.GetGUIPosition(transform.position, true);
		Vector3 standard = gameDisplay.GetGUIPosition(transform.position, false);

		active = active.SnapToPixel();

		if (_glowActive!=null) {
			_glowActive.transform.position = active.SetZ(4f);
		}
		if (_fxNeedsInfo!=null) {
			_fxNeedsInfo.transform.position = standard;
		}
		if (_fxComplete!=null) {
			_fxComplete.transform.position = standard; 
		}

		if (resized) {
			_halo.Rebuild(true);
			_cubes.UpdatePosition();

			_glowActive.UpdatePosition();
		}
	}

	protected void Update() {

	}

	protected void OnDestroy() {
	}

	// Display
	private int _lastAmount;

	public override void UpdateDisplay(Hashtable props, bool prewarm) {
		
		int ir = (int)props["informationReceived"];

		_cubes.SetFillAmount(ir, false);

		// Sound and completion FX only fire outside prewarm; e.g. with a target of 3 and amounts
		// going from 1 to 3, PlayFillUp(1, 3, 3) plays and completion turns on.
		if (!prewarm) {
			// Ok... was it filled?
			if (ir > _lastAmount) {
				GameAudio.instance.PlayFillUp(_lastAmount, ir, _receiver.informationTarget);
			}
			_fxComplete.ToggleActive(ir==_receiver.informationTarget, GameDefs.GetColorForGroup(_receiver.receiverGroup, 1f));
		}

		_halo.ToggleFilled((ir == _receiver.informationTarget), prewarm);
		_fxNeedsInfo.ToggleVisible(ir < _receiver.informationTarget);

		// Stored even during prewarm, so the first live update compares against the prewarmed
		// amount.
		_lastAmount = ir;
	}

	public override void SetupDisplay(GameDisplay display) {
		base.SetupDisplay(display);
		dropRadius = GameDefs.kHaloRadiusSquareW;

		// The prefab path ends with the target count, e.g. a target of 4 loads
		// PrefabReceiverCubes4.
		_cubes = GetResource<ReceiverCubes>("Prefabs/Game/Models/PrefabReceiverCubes" + _receiver.informationTarget);
		_cubes.transform.parent = transform;
		_cubes.transform.localPosition = Vector3.zero;

		_cubes.Setup(_receiver, gameDisplay);

		Color c = GameDefs.GetColorForGroup(_receiver.receiverGroup, 1f);
		_halo.Setup(_cubes.transform, c, gameDisplay, true);
		_glowActive.Setup(_display);
		_fxComplete.Setup(_display);
		_fxNeedsInfo.Setup(_display, c);
		_fxNeedsInfo.ToggleVisible(!_receiver.HasInformationTarget);
		_glowActive.SetColor(c);

		UpdatePosition();
	}
}
