// Stand-in for 2D Toolkit (tk2d): sprites, sliced sprites, text meshes and masks keep their data and build a quad mesh
// of their size (so Renderer.bounds measures them); buttons, cameras and camera anchors do their work. Nothing is
// drawn and there is no art. Not tk2d; a small working replacement.
using System;
using System.Collections.Generic;
using UnityEngine;

// The sprite names. Collections are not modelled (no art): every name gets an id, the same for all sprites,
// the first time it is used.
public class tk2dSpriteCollectionData : MonoBehaviour
{
	private static readonly List<tk2dSpriteDefinition> _definitions = new List<tk2dSpriteDefinition>();
	private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();

	internal static int SpriteId(string name)
	{
		int id;
		if (_ids.TryGetValue(name, out id)) return id;
		_ids[name] = _definitions.Count;
		_definitions.Add(new tk2dSpriteDefinition { name = name });
		return _definitions.Count - 1;
	}

	internal static tk2dSpriteDefinition Definition(int id)
	{
		return id >= 0 && id < _definitions.Count ? _definitions[id] : null;
	}
}

public class tk2dSpriteDefinition
{
	public string name;
}

// What tk2dBaseSprite and tk2dTextMesh share: a colour (found on an object without adding a component).
internal interface tk2dColored
{
	Color color { get; set; }
}

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public abstract class tk2dBaseSprite : MonoBehaviour, tk2dColored
{
	public enum Anchor { LowerLeft, LowerCenter, LowerRight, MiddleLeft, MiddleCenter, MiddleRight, UpperLeft, UpperCenter, UpperRight }

	[SerializeField] private Color _color = Color.white;
	[SerializeField] private Vector3 _scale = Vector3.one;
	[SerializeField] private int _spriteId = -1;

	public Color color
	{
		get { return _color; }
		set { _color = value; }
	}

	public Vector3 scale
	{
		get { return _scale; }
		set { _scale = value; Build(); }
	}

	// -1 until a sprite is set
	public int spriteId
	{
		get { return _spriteId; }
		set { _spriteId = value; Build(); }
	}

	public tk2dSpriteDefinition CurrentSprite
	{
		get { return tk2dSpriteCollectionData.Definition(_spriteId); }
	}

	public void SetSprite(string spriteName)
	{
		spriteId = tk2dSpriteCollectionData.SpriteId(spriteName);
	}

	public void SetSprite(int newSpriteId)
	{
		spriteId = newSpriteId;
	}

	protected void Awake()
	{
		Build();
	}

	// The quad of the sprite's size (none without art: a point at the pivot), anchored and scaled.
	public virtual void Build()
	{
		BuildQuad(this, Vector2.zero, Anchor.MiddleCenter, _scale);
	}

	internal static void BuildQuad(Component owner, Vector2 size, Anchor anchor, Vector3 scale)
	{
		MeshFilter filter = owner.GetComponent<MeshFilter>();
		if (filter == null) return;
		float x = -size.x * ((int)anchor % 3) * 0.5f, y = -size.y * ((int)anchor / 3) * 0.5f;
		Mesh mesh = filter.mesh;
		mesh.Clear();
		mesh.vertices = new Vector3[]
		{
			Vector3.Scale(new Vector3(x, y, 0), scale), Vector3.Scale(new Vector3(x + size.x, y, 0), scale),
			Vector3.Scale(new Vector3(x, y + size.y, 0), scale), Vector3.Scale(new Vector3(x + size.x, y + size.y, 0), scale)
		};
		mesh.triangles = new int[] { 0, 2, 1, 2, 3, 1 };
	}
}

public class tk2dSprite : tk2dBaseSprite
{
}

// A sprite stretched to dimensions (in units) around its anchor.
public class tk2dSlicedSprite : tk2dBaseSprite
{
	[SerializeField] private Vector2 _dimensions = new Vector2(50, 50);
	[SerializeField] private Anchor _anchor = Anchor.LowerLeft;

	public Vector2 dimensions
	{
		get { return _dimensions; }
		set { _dimensions = value; Build(); }
	}

	public Anchor anchor
	{
		get { return _anchor; }
		set { _anchor = value; Build(); }
	}

	public override void Build()
	{
		BuildQuad(this, _dimensions, _anchor, scale);
	}
}

// Text set and coloured at once; the mesh (its size) is rebuilt on Commit, or at the end of the frame.
// No font data: a fixed-pitch font of kCharWidth x kLineHeight units stands in, anchored lower left as tk2d's default.
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class tk2dTextMesh : MonoBehaviour, tk2dColored
{
	private const float kCharWidth = 8f;
	private const float kLineHeight = 16f;

	[SerializeField] private string _text = string.Empty;
	[SerializeField] private Color _color = Color.white;
	[SerializeField] private int _wordWrapWidth;
	private bool _dirty = true;

	public string text
	{
		get { return _text; }
		set { _text = value ?? string.Empty; _dirty = true; }
	}

	public Color color
	{
		get { return _color; }
		set { _color = value; }
	}

	// in units; 0 = no wrapping
	public int wordWrapWidth
	{
		get { return _wordWrapWidth; }
		set { _wordWrapWidth = value; _dirty = true; }
	}

	protected void LateUpdate()
	{
		if (_dirty) Commit();
	}

	public void Commit()
	{
		_dirty = false;
		int lines = 0, columns = 0;
		foreach (string line in FormatText())
		{
			lines++;
			columns = Math.Max(columns, line.Length);
		}
		tk2dBaseSprite.BuildQuad(this, new Vector2(columns * kCharWidth, lines * kLineHeight), tk2dBaseSprite.Anchor.LowerLeft, Vector3.one);
	}

	// The lines as shown: the text's own line breaks, and words wrapped at wordWrapWidth.
	private IEnumerable<string> FormatText()
	{
		foreach (string paragraph in _text.Split('\n'))
		{
			string line = string.Empty;
			foreach (string word in paragraph.Split(' '))
			{
				string longer = line.Length == 0 ? word : line + " " + word;
				if (_wordWrapWidth > 0 && line.Length > 0 && longer.Length * kCharWidth > _wordWrapWidth)
				{
					yield return line;
					line = word;
				}
				else
				{
					line = longer;
				}
			}
			yield return line;
		}
	}
}

// A depth mask quad of size (units) around its anchor.
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class tk2dUIMask : MonoBehaviour
{
	public tk2dBaseSprite.Anchor anchor = tk2dBaseSprite.Anchor.MiddleCenter;
	public Vector2 size = new Vector2(1, 1);

	protected void Awake()
	{
		Build();
	}

	public void Build()
	{
		tk2dBaseSprite.BuildQuad(this, size, anchor, Vector3.one);
	}
}

// Clicks are not traced through colliders here: SimulatePress does what a click on the button does.
public class tk2dButton : MonoBehaviour
{
	public delegate void ButtonHandlerDelegate(tk2dButton source);

	public Camera viewCamera;
	public string buttonDownSprite = string.Empty;
	public string buttonUpSprite = string.Empty;
	public string buttonPressedSprite = string.Empty;
	public GameObject targetObject;
	public string messageName = string.Empty;
	public float targetScale = 1.1f;
	private const float kPressedWaitTime = 0.3f;

	public event ButtonHandlerDelegate ButtonPressedEvent;

	// A click on the button: pressed (and the message to targetObject); the sprite shows the down, then
	// the pressed sprite, and the up one 0.3 s later. A disabled or inactive button takes no click.
	public void SimulatePress()
	{
		if (!enabled || !gameObject.activeInHierarchy) return;
		ShowSprite(buttonDownSprite);
		ShowSprite(buttonPressedSprite);
		if (ButtonPressedEvent != null) ButtonPressedEvent(this);
		if (targetObject != null && !string.IsNullOrEmpty(messageName)) targetObject.SendMessage(messageName);
		if (this != null && !string.IsNullOrEmpty(buttonUpSprite)) Invoke("ShowUpSprite", kPressedWaitTime);
	}

	private void ShowUpSprite()
	{
		ShowSprite(buttonUpSprite);
	}

	private void ShowSprite(string spriteName)
	{
		tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
		if (sprite != null && !string.IsNullOrEmpty(spriteName)) sprite.SetSprite(spriteName);
	}
}

[Serializable]
public class tk2dCameraSettings
{
	public enum OrthographicType { PixelsPerMeter, OrthographicSize }

	public OrthographicType orthographicType = OrthographicType.OrthographicSize;
	public float orthographicPixelsPerMeter = 1f;
	public float orthographicSize = 10f;
}

[Serializable]
public class tk2dCameraResolutionOverride
{
	public float scale = 1f;
}

// Sets the Unity camera's orthographic size from its settings (or those of the camera it inherits), in
// UpdateCameraMatrix and before each frame is drawn (LateUpdate). PixelsPerMeter: the screen height in units
// (pixels / pixels per meter / override scale); OrthographicSize: the given size. On Awake the settings take the
// camera's current size (the prefab's value, which is not known here).
[RequireComponent(typeof(Camera))]
public class tk2dCamera : MonoBehaviour
{
	[SerializeField] private tk2dCameraSettings cameraSettings = new tk2dCameraSettings();
	[SerializeField] private tk2dCameraResolutionOverride resolutionOverride = new tk2dCameraResolutionOverride();
	[SerializeField] private tk2dCamera inheritSettings;

	public tk2dCamera InheritConfig
	{
		get { return inheritSettings; }
		set { inheritSettings = value; }
	}

	public tk2dCamera SettingsRoot
	{
		get
		{
			tk2dCamera root = this;
			for (int depth = 0; root.inheritSettings != null && root.inheritSettings != root && depth < 8; depth++) root = root.inheritSettings;
			return root;
		}
	}

	public tk2dCameraSettings CameraSettings
	{
		get { return cameraSettings; }
	}

	public tk2dCameraResolutionOverride CurrentResolutionOverride
	{
		get { return SettingsRoot.resolutionOverride; }
	}

	protected void Awake()
	{
		cameraSettings.orthographicSize = camera.orthographicSize;
	}

	protected void LateUpdate()
	{
		UpdateCameraMatrix();
	}

	public void UpdateCameraMatrix()
	{
		Camera unityCamera = camera;
		tk2dCameraSettings settings = SettingsRoot.cameraSettings;
		if (settings.orthographicType == tk2dCameraSettings.OrthographicType.OrthographicSize)
			unityCamera.orthographicSize = settings.orthographicSize;
		else
			unityCamera.orthographicSize = unityCamera.pixelHeight / (2f * settings.orthographicPixelsPerMeter * CurrentResolutionOverride.scale);
	}
}

// Keeps its object at a corner, edge or centre of the anchor camera's screen (its z unchanged), every Update.
public class tk2dCameraAnchor : MonoBehaviour
{
	[SerializeField] private Camera _anchorCamera;
	[SerializeField] private tk2dBaseSprite.Anchor _anchorPoint = tk2dBaseSprite.Anchor.UpperLeft;

	public Camera AnchorCamera
	{
		get { return _anchorCamera; }
		set { _anchorCamera = value; }
	}

	public tk2dBaseSprite.Anchor AnchorPoint
	{
		get { return _anchorPoint; }
		set { _anchorPoint = value; }
	}

	// Placed when it starts, then every frame
	protected void Start()
	{
		Update();
	}

	protected void Update()
	{
		if (_anchorCamera == null) return;
		Vector3 screen = new Vector3(_anchorCamera.pixelWidth * ((int)_anchorPoint % 3) * 0.5f, _anchorCamera.pixelHeight * ((int)_anchorPoint / 3) * 0.5f, 0);
		Vector3 world = _anchorCamera.ScreenToWorldPoint(screen);
		world.z = transform.position.z;
		if (transform.position != world) transform.position = world;
	}
}

public class tk2dSpriteAnimationClip
{
	public tk2dSpriteAnimationFrame[] frames;
}

public class tk2dSpriteAnimationFrame
{
}

// No clip is ever set (there is no art): CurrentClip stays null and there is nothing to play.
public class tk2dSpriteAnimator : MonoBehaviour
{
	public tk2dSpriteAnimationClip CurrentClip
	{
		get { return null; }
	}

	public void Play() { }
	public void Stop() { }
	public void SetFrame(int currFrame) { }
}
