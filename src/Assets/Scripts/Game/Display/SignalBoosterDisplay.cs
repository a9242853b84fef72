/*
 * Shows a signal booster as an animated skinned model with halo, highlight, active glow and
 * completion particles, and feeds its silhouette edges to gameDisplay.outlinesThreaded. Each
 * Update bakes the skinned pose into _mesh under _syncLock and caches its vertices, view direction
 * and a shrunk world matrix. GetMatrix and UpdateOutline read those cached values under the same
 * lock, so outline readers see one consistent pose. UpdateDisplay turns the information counts
 * into highlight, activate and deactivate animations and repeater sounds.
 */
using UnityEngine;
using System.Collections;

[ExecuteInEditMode]
[RequireComponent(typeof(SignalBooster))]
public class SignalBoosterDisplay : AbstractElementDisplay, IOutlineTarget {
	
	private HaloDisplay _halo;
	private Highlight _highlight;
	private Animation _model;
	private SkinnedMeshRenderer _renderer;
	private GlowActive _glowActive;
	private ParticlesComplete _fxComplete;

	private SignalBooster _booster;
	/// <summary>
	/// Holds the informationReceived value seen at the last UpdateDisplay, so only changes between
	/// zero and non-zero trigger animations.
	/// </summary>
	private int _lastIR = 0;
	private Vector3[] _verticeLookup;
	private MeshTopology _topology;
	private Color32 _color;
	private Mesh _mesh;
	private Vector3 _viewDir;
	private bool _activated;
	private bool _shaking;
	/// <summary>
	/// Guards _verticeLookup, _viewDir and _matrixCache, which Update writes and the outline
	/// methods read.
	/// </summary>
	private object _syncLock;
	private Matrix4x4 _matrixCache;

	protected void Awake() {
		_lastIR = 0;
		_syncLock = new object();

		_model = transform.FindChild("Booster").animation;
		_renderer = _model.transform.FindChild("polySurface600").GetComponent<SkinnedMeshRenderer>();
		_mesh = new Mesh();

		// Silhouette topology for the booster mesh; it may be null, which Update and UpdateOutline
		// check.
		_topology = MeshTopologyManager.GetTopologyForMesh(MeshTopologyManager.kMeshBooster, _renderer.sharedMesh, MeshEdge.CompareType.Indices, true, false);
		
		_booster = GetComponent<SignalBooster>();
		// This subscription is removed in OnDestroy.
		_booster.EventActivated += HandleActivated;

		// Each effect comes from a prefab and is parented to this transform, so it follows and is
		// destroyed with the element.
		_halo = GetResource<HaloDisplay>("Prefabs/Game/Display/PrefabHalo");
		_halo.transform.parent = transform;
		_halo.transform.localPosition = Vector3.zero;

		_highlight = GetResource<Highlight>("Prefabs/Game/Display/PrefabHighlight");
		_highlight.transform.parent = transform;
		_highlight.transform.localPosition = new Vector3(0, 0, 0);

		_glowActive = GetResource<GlowActive>("Prefabs/Game/Display/PrefabFXActiveGlow");
		_glowActive.transform.parent = transform;
		_glowActive.transform.localPosition = Vector3.zero;

		_fxComplete = GetResource<ParticlesComplete>("Prefabs/Game/Display/PrefabFXCompleteSphere");
		_fxComplete.transform.parent = transform;
	}

	public override void PlayComplete() {
		_fxComplete.Play(GameDefs.GetColorForGroup(_booster.transmitterGroup));
	}

	protected void OnDestroy() {
		if (gameDisplay != null && gameDisplay.outlinesThreaded != null) {
			gameDisplay.outlinesThreaded.RemoveTarget(this);
		}
		if (Application.isEditor && !Application.isPlaying) {
			DestroyImmediate(_mesh);
		} else {
			Destroy(_mesh);
		}
		_booster.EventActivated -= HandleActivated;
	}

	protected void Update() {
		// The lock is recreated if missing, so lock() is never given null.
		if (_syncLock == null) {
			_syncLock = new object();
		}
		lock (_syncLock) {
			// The vertices are copied right after baking, so edge indices from the topology refer
			// to the same pose.
			_renderer.BakeMesh(_mesh);

			_verticeLookup = _mesh.vertices;

			if (_topology != null) {
				_topology.UpdateMesh(_mesh);
			}

			if (_display != null) {
				// This is the direction toward the viewer (world -Z) in the model's local space,
				// used to find silhouette edges.
				_viewDir = _model.transform.InverseTransformPoint(_model.transform.position-Vector3.forward);
				// The renderer's world matrix is applied after a uniform 0.935 scale about the
				// local origin.
				_matrixCache = _renderer.localToWorldMatrix * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one * 0.935f);
			}
		}
	}

	public override void Shake() {
		_model.Blend("AnimShake", 0.5f, 0.1f);
	}

	public override void ToggleAvailable(bool on, bool available, int index) {
		_halo.ToggleAvailable(available);
	}

	public override void ToggleSignalNear(bool isNear, ITransmitter transmitter) {
		_glowActive.ToggleActive(isNear);
		if (isNear) {
			_model.Blend("AnimComponentMouseDown", 0.5f, 0.1f);
		} else {
			_model.Blend("AnimComponentMouseUp", 0.5f, 0.1f);
		}
	}

	public float zOffset {
		get {
			return -4f;
		}
	}

	public Matrix4x4 GetMatrix(int id) {
		lock (_syncLock) {
			return _matrixCache;
		}
	}

	public void UpdateOutline() {
		if (_topology != null) {
			lock(_syncLock) {
				// Each silhouette edge becomes one outline line between its two cached vertices,
				// drawn in the receiver group colour.
				var silouhette = _topology.GetSilouhetteEdgesFromFaces(_viewDir);
				for (var i = 0; i < silouhette.Count; i++) {
					var edge = silouhette[i];
					var v1 = _verticeLookup[edge.vi1];
					var v2 = _verticeLookup[edge.vi2];
					_display.outlinesThreaded.AddLine(v1, v2, _color, this);
				}
			}
		}
	}

	public override void UpdatePosition(bool resized = false) {
		var pos = gameDisplay.GetGUIPosition(transform.position, false);

		if (_glowActive != null) {
			// The glow uses a pixel-snapped position, while the particles use the unsnapped pos
			// from above.
			_glowActive.transform.position = UtilsGeneric.SnapToPixel(gameDisplay.GetGUIPosition(transform.position));
		}

		if (_fxComplete != null) {
			_fxComplete.transform.position = pos;
		}

		// Halo and glow size depend on screen scale, so they are rebuilt only when the display is
		// resized.
		if (resized) {
			_halo.Rebuild(false);
			_glowActive.UpdatePosition();
		}
	}

	public override void UpdateDisplay(Hashtable props, bool prewarm) {
		var ia = (int)props["informationAvailable"];
		var ir = (int)props["informationReceived"];

		if (ia > 0) {
			// The highlight is started only when it is idle, so repeated updates do not restart
			// it.
			if (!_highlight.IsPlaying) {
				_highlight.Play(_halo.color, true);
			}
		} else {
			_highlight.Stop();
		}

		// activate
		if (ir > 0 && _lastIR == 0) {
			_model.CrossFade("Activate", 0.3f);
			_halo.ToggleFilled(true);
			GameAudio.instance.PlayRepeater(false);
			
		// deactivate
		} else if (ir == 0 && _lastIR > 0) {
			_model.CrossFade("Deactivate", 0.3f);
			_halo.ToggleFilled(false);
			GameAudio.instance.PlayRepeater(true);
		}

		_lastIR = ir;
	}

	public override void SetupDisplay(GameDisplay display) {
		base.SetupDisplay(display);
		UpdatePosition();
		display.outlinesThreaded.Allocate(54);
		display.outlinesThreaded.AddTarget(this);

		// Outline, glow and model tint use the receiver group colour; the halo and completion
		// effect use the transmitter group colour.
		_color = GameDefs.GetColorForGroup(_booster.receiverGroup);

		// setup children
		_highlight.Setup(display);
		_glowActive.Setup(_display);
		_fxComplete.Setup(_display);

		var groupColor = GameDefs.GetColorForGroup(_booster.transmitterGroup);

		_halo.Setup(_model.transform, groupColor, gameDisplay, false);
		_glowActive.SetColor(_color);
		// The model is tinted with the receiver colour at 0.8 brightness.
		_renderer.material.SetColor("_Color", UtilsColor.SetBrightness(_color, 0.8f));
	}

	private void HandleActivated(ITransmitter sender) {
		// Events that leave the activation state unchanged are ignored, so a blend is not
		// replayed.
		if (_activated == _booster.activated) {
			return;
		} else {
			_activated = _booster.activated;
		}
		if (_activated) {
			_model.Blend("AnimComponentMouseDown", 0.5f, 0.1f);
		} else {
			_model.Blend("AnimComponentMouseUp", 0.5f, 0.1f);
		}
	}
}
