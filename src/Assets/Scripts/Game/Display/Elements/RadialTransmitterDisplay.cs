/*
 * Drives the on-screen look of a radial transmitter: it spawns and parents a radius ring, a signal
 * packet, an active glow and completion particles, then animates them from the Hashtable passed to
 * UpdateDisplay. A change in the incoming radius switches the antenna on or off and starts a
 * HOTween tween on the radius property, whose setter pushes each value to the ring and packet,
 * while repeated ticks at the same radius only pulse. It also registers as an outline target:
 * Update caches a view direction and matrix that UpdateOutline and GetMatrix read to emit
 * silhouette edges of the antenna mesh. SetupDisplay builds the topology, registers the target and
 * sets the initial radius, so it must run before outlines or radius updates.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

[ExecuteInEditMode]
[RequireComponent(typeof(RadialTransmitter))]
public class RadialTransmitterDisplay : AbstractElementDisplay, IOutlineTarget {

	// Components
	private RadiusDisplay _radiusDisplay;
	private SignalRadiusPacket _packet;
	
	// Values
	private float _radius = 0f;

	private RadialTransmitter _cell;

	// Visuals
	private Animation _antenna;
	private Transform _antennaParts;
	private GlowActive _glowActive;
	private ParticlesComplete _fxComplete;

	// Outline Data
	private MeshTopology _topology;
	private Mesh _mesh;
	private Vector3[] _verts;
	


	/// <summary>
	/// _active follows whether the last applied radius was above zero; _activated follows the last
	/// ToggleSignalNear state so the antenna press and release animations only play on a change.
	/// </summary>
	private bool _active = false;
	private bool _activated = false;
	private bool _scaled = false;
	

	protected void Awake() {
		// Variable Setup
		_active = false;
		_spinVel = 0f;
		_lastPulseAmount = 0;
		
		// Object Setup
		_cell = GetComponent<RadialTransmitter>();
		_antenna = transform.FindChild("Antenna").animation;
		// This child's transform is spun in Update, and its mesh supplies the vertices and
		// topology for the silhouette outline.
		_antennaParts = transform.Find("Antenna/pasted__pCylinder1");

		// Radius
		_radiusDisplay = GetResource<RadiusDisplay>("Prefabs/Game/Display/PrefabRadiusDisplay");
		_radiusDisplay.transform.parent = this.transform;
		_radiusDisplay.transform.localPosition = new Vector3(0f, 0f, 8f); // Flat ground

		// Active FX
		_glowActive = GetResource<GlowActive>("Prefabs/Game/Display/PrefabFXActiveGlow");
		_glowActive.transform.parent = this.transform;
		_glowActive.transform.localPosition = Vector3.zero;

		// Packet
		_packet = GetResource<SignalRadiusPacket>("Prefabs/Game/Display/PrefabSignalRadiusPacket");
		_packet.transform.parent = this.transform;
		_packet.transform.localPosition = Vector3.zero;

		// Complete FX
		_fxComplete = GetResource<ParticlesComplete>("Prefabs/Game/Display/PrefabFXCompleteSphere");
		_fxComplete.transform.parent = this.transform;
	}

	public override void PlayComplete() {
		_radiusDisplay.Pulse(true, _cell.GetOutgoing());
		_fxComplete.Play(GameDefs.GetColorForGroup(_cell.transmitterGroup, 1f));
	}
	
	public override void ToggleSignalNear(bool isNear, ITransmitter transmitter) {
		_glowActive.ToggleActive(isNear);

		// The glow is refreshed on every call, but the antenna crossfade only fires when the near
		// state flips, so repeated calls with the same value don't restart the animation.
		if (_activated == isNear) {
			return;
		}

		_activated = isNear;

		if (_activated) {
			_antenna.CrossFade("AnimComponentMouseDown", 0.1f);
		}
		else {
			_antenna.CrossFade("AnimComponentMouseUp", 0.1f);
		}
	}

	public override void Shake() {
		_antenna.CrossFade("AnimShake", 0.1f);
	}

	private Vector3 _viewDir;
	private Matrix4x4 _matrixCache;
	float _spinVel;
	protected void Update() {
		if (_display != null) {
			// Cached so UpdateOutline and GetMatrix work from one frame's snapshot: the view
			// direction is a point one unit along -Z from the antenna, expressed in the antenna's
			// local space to match the mesh vertices.
			_viewDir = _antennaParts.InverseTransformPoint( _antennaParts.position - Vector3.forward );
			_matrixCache = _antennaParts.localToWorldMatrix;
		}

		if (_spinVel > 0f) {
			_antennaParts.transform.Rotate(Vector3.up, _spinVel * Time.deltaTime, Space.Self);
		}
		// Lerp by Time.deltaTime eases the spin toward 10 degrees per second while inactive and
		// toward 0 once active, so the antenna slows to rest while broadcasting.
		_spinVel = Mathf.Lerp(_spinVel, _active ? 0f : 10f, Time.deltaTime);
	}

	public override void UpdatePosition(bool resized = false) {
		Vector3 guiPos = gameDisplay.GetGUIPosition(transform.position, false);

		// The ring is forced to z 50 while the packet keeps the GUI z.
		_radiusDisplay.transform.position = guiPos.SnapToPixel().SetZ(50f);
		_packet.transform.position = guiPos.SnapToPixel();

		if (_glowActive != null) {
			_glowActive.transform.position = gameDisplay.GetGUIPosition(transform.position, true).SnapToPixel();
		}
		if (_fxComplete != null) {
			_fxComplete.transform.position = guiPos; 
		}
		if (resized) {
			_glowActive.UpdatePosition();
		}
	}

	// IOutlineTarget
	public float zOffset { get { return -4f; } }
	/// <summary>
	/// The id is ignored; every line this target adds uses id 0 and the antenna's cached matrix.
	/// </summary>
	public Matrix4x4 GetMatrix(int id) { return _matrixCache; }

	public void UpdateOutline() {
		if (_topology != null && IsSetup) {
			// Determine the silouhette outline from the viewing direction to represent contant outlines, then
			// display them.
			// Add the edges to the outlines
			List<MeshEdge> silouhetteEdges = _topology.GetSilouhetteEdgesFromFaces( _viewDir );
			for (int i = 0, l = silouhetteEdges.Count; i < l; ++i) {
				MeshEdge edge = silouhetteEdges[i];
				
				Vector3 a = _verts[edge.vi1];
				Vector3 b = _verts[edge.vi2];
				
				// Each silhouette edge is added as an opaque white line in mesh-local coordinates,
				// tagged with this target and id 0.
				_display.outlinesThreaded.AddLine(a, b, new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue), this, 0);
			}
		}
	}

	protected void OnDestroy() {
		if (gameDisplay != null && gameDisplay.outlinesThreaded != null) {
			gameDisplay.outlinesThreaded.RemoveTarget( this ); 
		}
		// _mesh came from MeshFilter.mesh, which gives this renderer its own mesh instance, so it
		// is destroyed here.
		Destroy(_mesh);
		_mesh = null;
	}

	// Display
	private int _lastPulseAmount;
	public override void UpdateDisplay(Hashtable props, bool prewarm) {
		var radius = gameDisplay.GetGUILength((float)props["radius"]);
		var ir = (int)props["informationReceived"];

		_packet.SetAmount(ir, Color.white);

		// A radius change drives on/off state and a tween; e.g. going from 120 to 80 GUI units
		// waits 0.3 s before shrinking, while growing starts at once.
		if (_radius != radius) {
			float delay = radius < _radius ? 0.3f : 0f;

			if (radius > 0f && _active==false) {
				// Turn on
				_antenna.CrossFade("On", 0.3f);
				_active = true;
				GameAudio.instance.PlayBroadcast();
				_radiusDisplay.SetOutgoing(_cell.GetOutgoing());

				AddParticles(radius);
			}
			else if (radius <= 0f && _active) {
				// Turn off
				_antenna.CrossFade("Off", 0.3f);
				_active = false;
			}

			// Resetting the pulse baseline here means the next same-radius tick compares against
			// this amount.
			_lastPulseAmount = ir;
			_radiusDisplay.EnableGrow();
			// Killing tweens on this object first keeps an earlier radius tween from fighting the
			// new one; the tween writes the radius property, whose setter updates ring and packet
			// on every step.
			HOTween.Kill(this);
			HOTween.To(this, 0.5f,
			           
			           new TweenParms()
			           .Prop("radius", radius)
			           .Ease(EaseType.EaseOutQuad)
			           .Delay(delay)
			           .OnComplete(_radiusDisplay.DisableGrow)
			           
			           );
		}
		else if (!prewarm && ir > 0 && _cell.radius > 0f) {
			// Play the cool transmission tick
			GameAudio.instance.PlayBroadcast();
			// The pulse is flagged as an increase, and edge particles are added, only when the
			// received amount rose since the last tick.
			_radiusDisplay.Pulse(ir > _lastPulseAmount, _cell.GetOutgoing());

			if (ir > _lastPulseAmount) {
				AddParticles(radius);
			}
			_lastPulseAmount = ir;
		}
	}

	public float radius {
		get { return _radius; }
		set {
			_radius = value;
			// Ring and packet are hidden whenever the radius is zero or negative.
			_radiusDisplay.gameObject.SetActive(_radius > 0f);
			_radiusDisplay.radius = _radius;
			_packet.gameObject.SetActive(_radius > 0f);
			_packet.SetRadius(_radius, _cell.meterAngle, _display);
		}
	}

	public override void SetupDisplay(GameDisplay display) {
		base.SetupDisplay(display);

		if (_cell.engine.level == null) {
			// Without a level the ring is light grey; otherwise it takes the world's first colour.
			_radiusDisplay.Setup(gameDisplay, new Color(0.9f, 0.9f, 0.9f, 1f), gameDisplay.GetGUILength(_cell.minRadius));
		}
		else {
			Color c = DataController.GetWorldForID(_cell.engine.level.worldID).color1;
			_radiusDisplay.Setup(gameDisplay, c, gameDisplay.GetGUILength(_cell.minRadius));
		}

		_glowActive.Setup(display);
		_fxComplete.Setup(_display);

		_mesh = _antennaParts.GetComponent<MeshFilter>().mesh;
		_topology = MeshTopologyManager.GetTopologyForMesh(MeshTopologyManager.kMeshRadial, _mesh, MeshEdge.CompareType.Indices, true);
		_verts = _mesh.vertices;

		gameDisplay.outlinesThreaded.Allocate(140);
		gameDisplay.outlinesThreaded.AddTarget( this );

		UpdatePosition();

		// The initial radius is set directly, not tweened, and stays zero until the cell has
		// received information.
		radius = _cell.informationRecieved > 0 ? gameDisplay.GetGUILength(_cell.radius) : 0f;
	}


	/// <summary>
	/// Both callers pass the current GUI radius as ir; the particles start at the ring's position.
	/// </summary>
	void AddParticles(float ir) {
		var p = UtilsGeneric.InstantiateResource<ParticlesBroadcastEdge>("Prefabs/Game/Display/PrefabFXBroadcastEdgeLoop");
		p.transform.parent = this.transform;
		p.transform.position = _radiusDisplay.transform.position;
		p.Setup(ir, _display.GetGUILength(GameDefs.kHaloRadiusW));
	}
}
