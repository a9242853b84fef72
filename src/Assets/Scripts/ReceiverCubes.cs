/*
 * Drives a group of child cubes that show how much of a receiver's target has been collected, each
 * cube with its own glow, outline colour and fill tween. Setup must run before the per-frame code,
 * because it gathers the children, creates the glows, takes the outline topology from the first
 * cube's mesh and registers with the display's threaded outline renderer. SetFillAmount marks
 * cubes whose index is below the amount as full. Update spins every cube while the amount equals
 * the receiver's target, and caches each cube's view direction and matrix for UpdateOutline and
 * GetMatrix, which look them up by cube index.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class ReceiverCubes : MonoBehaviour, IOutlineTarget
{

	public const float kCubeSpinSpeed = 35.0f;

	public Material fillMaterial;

	private float _lastAmount = 0.0f;
	/// <summary>
	/// Current Y angle of the cubes in degrees. _spinVel is in degrees per second.
	/// </summary>
	private float _spinAmount = 0.0f;
	private float _spinVel = 0.0f;
	private float _startRotationY = 0.0f;
	/// <summary>
	/// Whether the previous Update saw the target reached, so the return-to-rest tween starts only
	/// on the frame that this changes.
	/// </summary>
	private bool _wasRotating = false;

	private GameDisplay _display = null;
	private IReceiver _receiver = null;

	private MeshTopology _topologyOutline = null;
	private Vector3[] _verticeLookup = null;

	private bool _available = false;
	private bool _activated = false;

	private float _glowAlpha   = 0.0f;
	private Color32 _colorFill;
	private float _colorAlpha  = 0.0f;

	private Tweener _colorTween = null;
	private Tweener _shakeTween = null;
	private Tweener _rotateTween = null;
	
	private List<ReceiverCube> _cubes       = null;
	private List<Vector3> _viewDirs         = null;
	private List<Matrix4x4> _matrixCaches   = null;
	private List<GlowInformation> _glows    = null;
	private List<Color32> _colors           = null;

	public Color32 colorOutline { get; set; }
	public Color32 colorFill
	{
		get { return _colorFill; }
		set
		{
			_colorFill = value;
			UpdateFillColor();
		}
	}
	public float colorAlpha
	{
		get { return _colorAlpha; }
		set
		{
			_colorAlpha = value;
			UpdateFillColor();
		}
	}

	protected void Awake()
	{
		_available = true;
		_lastAmount = -1.0f;
		// This runs UpdateFillColor before _cubes exists, which is why that method returns early
		// on a null list.
		colorAlpha = 1.0f;

		_cubes = new List<ReceiverCube>();
		_viewDirs = new List<Vector3>();
		_matrixCaches = new List<Matrix4x4>();
		_colors = new List<Color32>();

		fill = 0.0f;
	}
	public float zOffset { get { return -4.0f; } }
	public float fill
	{
		get { return _lastAmount; }
		set
		{
			// Only stores the value. Cube fills and colours change through SetFillAmount and
			// UpdateOutlineColors.
			if (value == _lastAmount) { return; }
			_lastAmount = value;
		}
	}

	protected void OnDestroy()
	{
		if (_display != null) { _display.outlinesThreaded.RemoveTarget(this); }
	}

	public void ToggleAvailable(bool available)
	{
		// Only a change of state does anything. Going unavailable fades alpha to 0.3, and becoming
		// available fades it back to 1. The old colour tween is killed so two tweens never drive
		// colorAlpha at once.
		if (_available && !available)
		{
			if (_colorTween != null) { HOTween.Kill(_colorTween); }
			_colorTween = HOTween.To(this, 0.3f, new TweenParms()
				.Prop("colorAlpha", 0.3f)
				.Ease(EaseType.EaseInOutQuad));

			for (int i = 0, count = _glows.Count; i < count; i++)
			{
				_glows[i].ToggleActivated(available);
			}

			_available = false;
		}
		else if (!_available && available)
		{
			if (_colorTween != null) { HOTween.Kill(_colorTween); }
			_colorTween = HOTween.To(this, 0.3f, new TweenParms()
				.Prop("colorAlpha", 1.0f)
				.Ease(EaseType.EaseInOutQuad));

			for (int i = 0, count = _glows.Count; i < count; i++)
			{
				_glows[i].ToggleActivated(available);
			}

			_available = true;
		}
	}

	public void ToggleActivated(bool activated)
	{
		if (_activated == activated) { return; }
		_activated = activated;

		if (_activated)
		{
			animation.CrossFade("AnimComponentMouseDown", 0.1f);
		}
		else
		{
			animation.CrossFade("AnimComponentMouseUp", 0.1f);
		}
	}

	public void Setup(IReceiver receiver, GameDisplay display)
	{
		// The dark group colour fills the cubes and the bright one outlines them. The fill is
		// applied again at the end of Setup, once the cube list is populated.
		colorFill = GameDefs.GetDarkColorForGroup(receiver.receiverGroup);
		colorOutline = GameDefs.GetColorForGroup(receiver.receiverGroup);

		// Create the glows
		_glows = new List<GlowInformation>();
		// Index i in _cubes, _viewDirs, _matrixCaches, _colors and _glows refers to the same child
		// cube.
		for (int i = 0, count = transform.childCount; i < count; i++)
		{
			ReceiverCube rc = transform.GetChild(i).GetComponent<ReceiverCube>();
			_cubes.Add(rc);
			_viewDirs.Add(Vector3.zero);
			_matrixCaches.Add(rc.transform.localToWorldMatrix);

			// The first child's local Y angle becomes the rest angle that spinning starts from and
			// tweens back to.
			if (i == 0) { _startRotationY = rc.transform.localEulerAngles.y; }

			GlowInformation glow = UtilsGeneric.InstantiateResource<GlowInformation>("Prefabs/Game/Display/PrefabFXInfoGlow");
			glow.transform.parent = transform.parent;
			glow.transform.position = UtilsGeneric.SetZ(display.GetGUIPosition(rc.transform.position, true), -6.0f);
			glow.transform.localScale = rc.transform.localScale;

			glow.Setup(display);
			_colors.Add(colorOutline);
			_glows.Add(glow);
		}

		_spinAmount = _startRotationY;

		// Create the outline
		Mesh mesh = _cubes[0].GetComponent<MeshFilter>().mesh;
		// One vertex array serves every cube. Lines are added in local space together with the
		// cube's index.
		_verticeLookup = mesh.vertices;
		_topologyOutline = MeshTopologyManager.GetTopologyForMesh(MeshTopologyManager.kMeshReceiver, mesh, MeshEdge.CompareType.Indices, true, true);

		_display = display;
		// Reserves ten per cube, so four cubes request 40.
		_display.outlinesThreaded.Allocate(10 * _cubes.Count);
		_display.outlinesThreaded.AddTarget(this);

		// Save a ref to the receiver just in case
		_receiver = receiver;

		UpdateFillColor();
	}

	public void UpdateOutlineColors()
	{
		for (int i = 0, count = _cubes.Count; i < count; i++)
		{
			// A fractional amount counts partly filled cubes as present: 2.5 brightens cubes 0, 1
			// and 2.
			bool present = i < _lastAmount;
			_colors[i] = present ? (Color32)UtilsColor.SetBrightness(colorOutline, 1.3f) : colorOutline;
		}
	}
	public void Shake()
	{
		animation.CrossFade("AnimShake", 0.1f);
	}
	public void SetFillAmount(float amount, bool prewarm = false)
	{
		if (amount == _lastAmount) { return; }

		for (int i = 0, count = _cubes.Count, n = 0; i < count; i++)
		{
			ReceiverCube rc = _cubes[i];
			GlowInformation glow = _glows[i];

			bool isFull = i < amount;
			bool wasFull = i < _lastAmount;
			// Example with five cubes going from 1 to 3: cubes 1 and 2 tween to full with delays
			// of 0 and 0.1 s. n counts only the cubes that change, so the stagger always begins at
			// zero. Prewarm sets the fill instantly.
			if (isFull && !wasFull && amount > _lastAmount)
			{
				glow.ToggleActive(true);
				_colors[i] = UtilsColor.SetBrightness(colorOutline, 1.3f);

				if (!prewarm)
				{
					HOTween.Kill(rc);
					HOTween.To(rc, 0.2f, new TweenParms()
						.Prop("fill", 1)
						.Ease(EaseType.EaseInQuad)
						.Delay(n * 0.1f));
				}
				else
				{
					rc.fill = 1.0f;
				}

				n++;
			}
			else if (wasFull && !isFull && amount < _lastAmount)
			{
				glow.ToggleActive(false);
				_colors[i] = colorOutline;

				if (!prewarm)
				{
					HOTween.Kill(rc);
					HOTween.To(rc, 0.2f, new TweenParms()
						.Prop("fill", 0)
						.Ease(EaseType.EaseInQuad)
						.Delay(n * 0.1f));
				}
				else
				{
					rc.fill = 0.0f;
				}

				n++;
			}
		}

		fill = amount;
	}
	public float spinAmount
	{
		get { return _spinAmount; }
		set
		{
			// C# % keeps the sign of the value, so 370 becomes 10 and -30 stays -30. The result
			// overwrites each cube's world Y angle.
			_spinAmount = value % 360.0f;
			for (int i = 0, count = _cubes.Count; i < count; i++)
			{
				ReceiverCube rc = _cubes[i];
				Vector3 euler = rc.transform.eulerAngles;
				euler.y = _spinAmount;
				rc.transform.eulerAngles = euler;
			}
		}
	}

	protected void Update()
	{
		if (_receiver == null) { return; }

		// Exact float comparison, so spinning starts only when the fill equals the target.
		bool isComplete = _lastAmount == _receiver.informationTarget;

		if (_spinVel > 0.0f && isComplete)
		{

			// On the first completed frame, a pending return-to-rest tween is stopped so it does
			// not fight the spin.
			if(!_wasRotating && _rotateTween != null){
				HOTween.Kill(_rotateTween);
			}

			spinAmount += _spinVel * Time.deltaTime;

		}
		else if(!isComplete && _wasRotating)
		{
			// Runs only on the frame the target stops being met, because _wasRotating is updated
			// below. Rotation then eases back to the rest angle after 0.2 s.
			_rotateTween = HOTween.To(this, 0.8f, new TweenParms()
				.Prop("spinAmount", _startRotationY)
				.Ease(EaseType.EaseOutQuad)
				.Delay(0.2f));
		}

		// Each frame closes a deltaTime fraction of the gap. At 60 fps from rest, the speed rises
		// to about 35/60 ≈ 0.58.
		_spinVel = Mathf.Lerp(_spinVel, isComplete ? kCubeSpinSpeed : 0.0f, Time.deltaTime);
		_wasRotating = isComplete;

		for (int i = 0, count = _cubes.Count; i < count; i++)
		{
			ReceiverCube rc = _cubes[i];
			// One unit towards world -Z, expressed in the cube's local space, is the view
			// direction used to find silhouette edges.
			_viewDirs[i] = rc.transform.InverseTransformPoint(rc.transform.position - Vector3.forward);
			// Cached so that GetMatrix returns without reading transforms.
			_matrixCaches[i] = rc.GetMatrix();
		}
	}

	public Matrix4x4 GetMatrix(int id)
	{
		return _matrixCaches[id];
	}

	public void UpdateOutline()
	{

		for (int a = 0, outerCount = _cubes.Count; a < outerCount; a++)
		{

			List<MeshEdge> edges = _topologyOutline.GetSilouhetteEdgesFromFaces(_viewDirs[a]);
			List<int> addedVertices = new List<int>();

			Color32 outlineColor = _colors[a];
			// colorAlpha 0.3 gives an alpha byte of 76.
			outlineColor.a = (byte)(255.0f * colorAlpha);

			for (int i = 0, count = edges.Count; i < count; i++)
			{
				MeshEdge me = edges[i];

				// Edges whose pointID was already drawn for this cube are skipped. The set is
				// rebuilt for each cube.
				if (addedVertices.Contains(me.pointID)) { continue; }
				addedVertices.Add(me.pointID);

				Vector3 p1 = _verticeLookup[me.vi1];
				Vector3 p2 = _verticeLookup[me.vi2];

				_display.outlinesThreaded.AddLine(p1, p2, outlineColor, this, a);
			}
		}
	}

	public void UpdateFillColor()
	{
		if (_cubes == null || _cubes.Count == 0) { return; }

		Color32 fc = colorFill;
		// A pure white fill is dimmed to 60% brightness before the alpha is applied.
		if (fc == Color.white) { fc = UtilsColor.SetBrightness(fc, 0.6f); }
		fc = UtilsColor.SetAlpha(fc, _colorAlpha);

		for (int i = 0, count = _cubes.Count; i < count; i++)
		{
			ReceiverCube rc = _cubes[i];
			rc.renderer.material.SetColor("_Color", fc);
		}
	}
	public void UpdatePosition()
	{
		for (int i = 0, count = _cubes.Count; i < count; i++)
		{
			ReceiverCube rc = _cubes[i];
			GlowInformation glow = _glows[i];

			// Same GUI placement at z -6 as in Setup, so the glow follows the cube.
			glow.transform.position = UtilsGeneric.SetZ(_display.GetGUIPosition(rc.transform.position, true), -6.0f);
			glow.UpdatePosition();
		}
	}

}
