/*
 * Drives the on-screen look of a cell transmitter: it reacts to the component's activation event,
 * fades its colour when availability changes, plays open and close animations when information
 * becomes available, and keeps ghost packet displays in step with the shared packet list. Each
 * Update bakes the skinned mesh into a reused mesh, refreshes the topology and caches a view
 * direction and matrix. UpdateOutline later reads that cached state to send silhouette edges to
 * the display's threaded outline renderer. Update and UpdateOutline return early while IsSetup is
 * false.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween;
using Holoville.HOTween.Core.Easing;

[ExecuteInEditMode, RequireComponent(typeof(CellTransmitter))]
public class CellTransmitterDisplay : AbstractElementDisplay, IOutlineTarget
{
    private Highlight _highlight;
    private CellTransmitter _cell;

    private Vector3 _startScale;

    private Transform _sphere;

    private Animation _model;
    private SkinnedMeshRenderer _renderer;
    private GlowActive _glowActive;
    private ParticlesComplete _fxComplete;
    /// <summary>
    /// Last seen states, kept so animations, audio and tweens run only when a state actually
    /// changes.
    /// </summary>
    private bool _opened;
    private bool _activated;
    private bool _available;

    private Holoville.HOTween.Tweener _shakeTween;
    private Holoville.HOTween.Tweener _colorTween;

    /// <summary>
    /// Ghost displays keyed by packet; entries are added and removed only in UpdateCellDisplay.
    /// </summary>
    private Dictionary<InformationPacket, GhostPacketDisplay> _ghostPackets;

    /// <summary>
    /// Vertex positions copied from the baked mesh every Update and indexed by edge vertex indices
    /// in UpdateOutline.
    /// </summary>
    private Vector3[] _verticeLookup;
    private MeshTopology _topology;
    private Mesh _mesh;

    private Vector3 _viewDir;
    private Matrix4x4 _matrixCache;

    protected void Awake()
    {
        _available = true;
        _opened = false;

        _ghostPackets = new Dictionary<InformationPacket, GhostPacketDisplay>();

        _sphere = transform.FindChild("Sphere");

        _model = transform.FindChild("CellTower").animation;
        _renderer = _model.GetComponent<SkinnedMeshRenderer>();

        _renderer.SetBlendShapeWeight(0, 1f);
        
        _cell = GetComponent<CellTransmitter>();
        // Unsubscribed again in OnDestroy.
        _cell.EventActivated += HandleActivated;
        
        _highlight = GetResource<Highlight>("Prefabs/Game/Display/PrefabHighlight", false);
        _highlight.transform.parent = transform;
        _highlight.transform.localPosition = new Vector3(0f, 0f, 0f);

        _glowActive = GetResource<GlowActive>("Prefabs/Game/Display/PrefabFXActiveGlow", false);
        _glowActive.transform.parent = transform;
        _glowActive.transform.localPosition = Vector3.zero;

        _fxComplete = GetResource<ParticlesComplete>("Prefabs/Game/Display/PrefabFXCompleteSphere", false);
        _fxComplete.transform.parent = transform;

        // Reused as the BakeMesh target each frame and destroyed in OnDestroy.
        _mesh = new Mesh();
        _topology = MeshTopologyManager.GetTopologyForMesh(MeshTopologyManager.kMeshCell, _renderer.sharedMesh, MeshEdge.CompareType.Indices, true, false);
    }

    public UnityEngine.Color32 color { get; set; }

    /// <summary>
    /// Treats the transmitter as a screen-space circle at its GUI position, using the halo radius
    /// when receiving and the smaller cell radius otherwise.
    /// </summary>
    public override bool HitTestLine(Vector3 start, Vector3 end, ref Vector3 hitPoint, bool receiving)
    {
        return UtilsMath.CircleIntersection(start, end, _display.GetGUIPosition(transform.position, false), _display.GetGUILength(receiving ? GameDefs.kHaloRadiusW : GameDefs.kCellRadius, false), ref hitPoint);
    }

    protected void OnDestroy()
    {
        if (gameDisplay != null && gameDisplay.outlinesThreaded != null)
            gameDisplay.outlinesThreaded.RemoveTarget(this);

        if (_cell != null)
            _cell.EventActivated -= HandleActivated;

        Destroy(_mesh);
        _mesh = null;
    }

	public override void SetupDisplay (GameDisplay display) {
        base.SetupDisplay (display);

        UpdatePosition();

        color = GameDefs.GetColorForGroup(_cell.transmitterGroup);

        _sphere.renderer.material.SetColor("_Color", color);
        _sphere.renderer.material.SetColor("_RimColor", color);
        _highlight.Setup(display);
        _glowActive.Setup(display);
        _fxComplete.Setup(_display);
        _glowActive.SetColor(GameDefs.GetColorForGroup(_cell.receiverGroup));

        display.outlinesThreaded.Allocate(100);
        // OnDestroy removes this target again.
        display.outlinesThreaded.AddTarget(this);
    }

    protected void Update()
    {
        if (!IsSetup)
            return;

        // Baking must come first, because the vertex copy and the topology update read the freshly
        // baked mesh.
        _renderer.BakeMesh(_mesh);
        _verticeLookup = _mesh.vertices;
        _topology.UpdateMesh(_mesh);

        // The point is the model's position shifted one unit along world -Z, so its local
        // coordinates are that offset in model space, a direction with the translation removed.
        _viewDir = _model.transform.InverseTransformPoint(_model.transform.position - Vector3.forward);
        _matrixCache = _model.transform.localToWorldMatrix;

        UpdatePosition();
    }

    public override void PlayComplete()
    {
        _fxComplete.Play(GameDefs.GetColorForGroup(_cell.transmitterGroup));
    }

    /// <summary>
    /// The glow always follows isNear, but press and release blends are skipped while activated, so
    /// they do not override the pose set in HandleActivated.
    /// </summary>
    public override void ToggleSignalNear (bool isNear, ITransmitter transmitter) {
        _glowActive.ToggleActive(isNear);
        if (isNear && !_activated)
        {
            _model.Blend("AnimComponentMouseDown", 0.5f, 0.1f);
        }
        else if (!isNear && !_activated)
        {
            _model.Blend("AnimComponentMouseUp", 0.5f, 0.1f);
        }
    }
    /// <summary>
    /// Acts only when availability flips; any running colour tween is killed first so two tweens
    /// never fight over color, then alpha fades to 0.3 or 1 over 0.3 seconds.
    /// </summary>
    public override void ToggleAvailable(bool on, bool available, int index)
    {
        if (_available && !available)
        {
            if (_colorTween != null)
                _colorTween.Kill();
            _colorTween = HOTween.To(this, 0.3f, new TweenParms().Prop("color", (UnityEngine.Color32)((UnityEngine.Color)color).SetAlpha(0.3f)).Ease(EaseType.EaseInOutQuad).OnUpdate(UpdateColors));
            _available = false;
        }
        else if (!_available && available)
        {
            if (_colorTween != null)
                _colorTween.Kill();
            _colorTween = HOTween.To(this, 0.3f, new TweenParms().Prop("color", (UnityEngine.Color32)((UnityEngine.Color)color).SetAlpha(1)).Ease(EaseType.EaseInOutQuad).OnUpdate(UpdateColors));
            _available = true;
        }
    }
    public override void Shake()
    {
        _model.Blend("AnimShake", 0.5f, 0.1f);
    }

    #region IOutlineTarget impl.

    public float zOffset
    {
        get
        {
            return -4f;
        }
    }

    /// <summary>
    /// Ignores id and returns the matrix cached in the last Update.
    /// </summary>
    public Matrix4x4 GetMatrix(int id)
    {
        return _matrixCache;
    }

    public void UpdateOutline()
    {
        if (!IsSetup)
            return;

        // Edges are chosen against the cached view direction; their vertices come from the baked
        // mesh and so share the model's local space with the matrix GetMatrix returns.
        var edges = _topology.GetSilouhetteEdgesFromFaces(_viewDir);

        for (int i = 0, ic = edges.Count; i < ic; ++i)
        {
            var edge = edges[i];
            var v1 = _verticeLookup[edge.vi1];
            var v2 = _verticeLookup[edge.vi2];

            _display.outlinesThreaded.AddLine(v1, v2, color, this, 0);
        }
    }

    #endregion

    /// <summary>
    /// The glow uses the scaled GUI position and the completion effect the unscaled one, each
    /// snapped to whole pixels.
    /// </summary>
    public override void UpdatePosition(bool resized = false)
    {
        Vector3 posScaled = gameDisplay.GetGUIPosition(transform.position, true);
        Vector3 posWorld = gameDisplay.GetGUIPosition(transform.position, false);
        posWorld = posWorld.SnapToPixel();

        posScaled = posScaled.SnapToPixel();

        if (_glowActive != null) {
            _glowActive.transform.position = posScaled;
		}

        if (_fxComplete != null)
            _fxComplete.transform.position = posWorld;

        if (resized)
            _glowActive.UpdatePosition();
    }
    public override void UpdateDisplay(Hashtable props, bool prewarm) {
        // Prewarm updates only this cell with index -1; otherwise every cell display in the scene
        // is updated, and the array position decides which one may play audio.
        if (prewarm)
        {
            UpdateCellDisplay(props, -1);
        }
        else
        {
            CellTransmitterDisplay[] cells = GameObject.FindObjectsOfType<CellTransmitterDisplay>();
            for (int i = 0, ic = cells.Length; i < ic; ++i)
                cells[i].UpdateCellDisplay(props, i);
        }
    }

    public void UpdateCellDisplay(Hashtable props, int index)
    {
        // Expects three kinds of key: "informationAvailable" as an int, this cell's creationID
        // mapping to the packets it needs, and "sharedPackets".
        int informationAvailable = (int)props["informationAvailable"];

        InformationPacket[] packetsNeeded = props[_cell.creationID] as InformationPacket[];
        InformationPacket[] sharedPackets = props["sharedPackets"] as InformationPacket[];

        // Don't remove tweening ghosts thats haven't been removed yet
        List<InformationPacket> removed = new List<InformationPacket>();
        foreach (var kv in _ghostPackets)
        {
            GhostPacketDisplay d = kv.Value;
            InformationPacket packet = d.packet;
            // The sender of the packet's most recent signal, or null when it has no signals.
            AbstractElement from = packet.signals.Count > 0 ? packet.signals[packet.signals.Count - 1].from as AbstractElement : null;
            // A packet no longer in the shared list loses its ghost; if this cell sent its last
            // signal, the ghost first moves to the packet's last position.
            if (System.Array.IndexOf(sharedPackets, d.packet) == -1)
            {
                // Tween last position if the packet was removed because it was destroyed
                if (from != null && from == _cell)
                {
                    d.MoveTo(packet.last);
                }
                d.Remove(false);
                removed.Add(d.packet);
            }
        }

        // Removal happens after the loop because changing a dictionary while enumerating it
        // throws.
        foreach (InformationPacket p in removed)
        {
            _ghostPackets.Remove(p);
        }

        // Adds ghosts for shared packets this cell does not need and does not already show; with
        // shared {A, B} and needed {A}, only B gets a ghost.
        for (int i = sharedPackets.Length - 1; i >= 0 ; --i)
        {
            InformationPacket p = sharedPackets[i];
            if (System.Array.IndexOf(packetsNeeded, p) == -1 && !_ghostPackets.ContainsKey(p))
            {
                GhostPacketDisplay g = UtilsGeneric.InstantiateResource<GhostPacketDisplay>("Prefabs/Game/Display/PrefabGhostPacket");
                g.transform.parent = transform;
                g.Setup(_cell, p, gameDisplay);
                _ghostPackets.Add(p, g);
            }
        }

		// Opens or closes only on a change of state, so repeated updates with the same count
		// replay nothing.
		if (informationAvailable > 0 && !_opened) {
			_model.PlayQueued("On", QueueMode.CompleteOthers);
			_highlight.Play(color, true, 0);
			_opened = true;

			// Only the first display in the found array plays the sound, so several cells opening
			// together produce one sound.
			if (index == 0) GameAudio.instance.PlayBasestation(false);
		} else if (informationAvailable <= 0 && _opened) {
			_model.PlayQueued("Off", QueueMode.CompleteOthers);
            _highlight.Stop();
			_opened = false;
		}
    }

    private void UpdateColors()
    {
		// Maps the tweened alpha to a grey from black to white; alpha 255 gives white and alpha 0
		// gives black.
		float c = color.a / 255.0f;
		_renderer.material.SetColor("_Color", Color.Lerp(Color.black, Color.white, c));
    }

    private void HandleActivated(ITransmitter sender)
    {
        // Ignores events that leave the activation state unchanged, so blends are not replayed.
        if (_activated == _cell.activated)
            return;

        _activated = _cell.activated;

        if (_activated)
        {
            _model.Blend("AnimComponentMouseDown", 0.5f, 0.1f);
        }
        else
        {
            _model.Blend("AnimComponentMouseUp", 0.5f, 0.1f);
        }
    }
}
