/*
 * Builds the level-select panel for one world: a title, an optional shape button, a lock overlay
 * when the world is locked, one flat button per level placed from its x and y, and a mesh of
 * coloured strips between connected buttons. Setup must run first; it fills the button lookup,
 * connection list and particle-button list, sets the scroll width and builds the strip mesh. While
 * enabled, UpdateColors repaints the strips from each target button's connectionColor, and button
 * presses are forwarded as EventLevelSelected or EventShapeSelected.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;


public class ComponentLevelSet : AbstractScrollPanel
{

	public const int kCols = 4;
	public const float kSpacing = 22f;
	public const float kSize = 121f;
	public const float kRectSize = 43f;
	public const float kRectSize2 = 86f;

	public delegate void LevelSetEvent(LevelVO level, ComponentLevelButtonFlat button);
	public event LevelSetEvent EventLevelSelected;

	public delegate void ShapeSetEvent(WorldVO world, ComponentLevelButtonFlat button);
	public event ShapeSetEvent EventShapeSelected;

	public Material connectionMaterial;

	public Transform prefabButtonFlat;
	public Transform prefabLock;
	public Transform prefabParticles;

	private Dictionary<LevelVO, ComponentLevelButtonFlat> _buttonLookup;
	private tk2dTextMesh _textWorld;
	private tk2dSprite _spriteIcon;
	private Transform _containerTitle;
	private ComponentLock _lock;
	private ComponentLevelButtonFlat _buttonInfo;
	private ComponentLevelButtonFlat _buttonStart;
	/// <summary>
	/// Indexed by PlayButtonParticles: the shape button comes first when SetupAsShape returns true,
	/// then unfinished unlocked levels whose shape has been seen.
	/// </summary>
	private List<ComponentLevelButtonFlat> _particleButtons;
	private ParticleSystem _fxParticles;
	private Mesh _connectionMesh;

	private List<ConnectionVO> _connections;
	private Color32[] _colors;

	/// <summary>
	/// The shape button when the world has one, otherwise the hidden first level button of a locked
	/// world; null for an unlocked world without a shape button.
	/// </summary>
	public ComponentLevelButtonFlat buttonStart
	{
		get { return _buttonStart; }
	}

	/// <summary>
	/// Levels in locked are forced into the locked state, and their buttons are appended to the
	/// caller's lockedButtons list.
	/// </summary>
	public void Setup(WorldVO world, bool IsUnlocked, List<LevelVO> locked, List<ComponentLevelButtonFlat> lockedButtons)
	{

		// allocate mem
		_particleButtons = new List<ComponentLevelButtonFlat>(); 
		_connections = new List<ConnectionVO>();
		_buttonLookup = new Dictionary<LevelVO, ComponentLevelButtonFlat>();

		// cache components
		_containerTitle = transform.FindChild("ContainerTitle");
		_textWorld = _containerTitle.FindChild("TextWorld").GetComponent<tk2dTextMesh>();
		_spriteIcon = _containerTitle.FindChild("SpriteIcon").GetComponent<tk2dSprite>();
		Transform containerUnlocked = transform.FindChild("ContainerUnlocked");
		Transform containerLock = transform.FindChild("ContainerLock");
		
		// title
		_textWorld.text = world.name;
		_textWorld.color = world.buttonColor;
		_textWorld.Commit();
		_spriteIcon.SetSprite(world.iconName);
		_spriteIcon.color = world.buttonColor;

		// bounds and scroll
		float min = float.MaxValue;
		float max = float.MinValue;
		float offset = 0;

		// setup info button
		if(!string.IsNullOrEmpty(world.shapeName))
		{
			_buttonInfo = (Instantiate(prefabButtonFlat) as Transform).GetComponent<ComponentLevelButtonFlat>();
			_buttonInfo.transform.parent = containerUnlocked;
			_buttonInfo.transform.localPosition = UtilsGeneric.SnapToPixel(new Vector3(0f, 0f, 5));
			if (_buttonInfo.SetupAsShape(world)) {
				_particleButtons.Add(_buttonInfo);
			}
			_buttonInfo.button.ButtonPressedEvent += HandleShape;
			_buttonStart = _buttonInfo;  
			min = 0;
			offset = 150f;
			// The shape button exists even for a locked world but stays hidden; PlayUnlock
			// reactivates it through _buttonStart.
			_buttonInfo.gameObject.SetActive(IsUnlocked);
		}

		// setup lock
		if(!IsUnlocked)
		{
			_lock = (Instantiate(prefabLock) as Transform).GetComponent<ComponentLock>();
			_lock.transform.parent = containerLock;
			_lock.transform.localPosition = new Vector3(0f, 0f, -5f);
			_lock.Setup(world);
			_textWorld.gameObject.SetActive(false);
			_spriteIcon.gameObject.SetActive(false);
			min = 0;
		}

		// setup level buttons
		for(int i = 0, l = world.levels.Length; i < l; i ++)
		{
			// lookups
			LevelVO level = DataController.GetLevelForID(world.levels[i]);
			ComponentLevelButtonFlat button = (Instantiate(prefabButtonFlat) as Transform).GetComponent<ComponentLevelButtonFlat>();

			// setup			
			button.transform.parent = containerUnlocked;
			button.transform.localPosition = UtilsGeneric.SnapToPixel( new Vector3(level.x + offset, level.y, 5) );

			// position main button for shape button
			if(i == 0 && _lock != null && _buttonInfo == null) 
			{
				// With a lock but no shape button, the first level button is hidden and becomes
				// _buttonStart so PlayUnlock can show it.
				button.gameObject.SetActive(false);
				_buttonStart = button;
			}

			// connection
			if(i == 0 && _buttonInfo != null) 
			{
				// In this loop only the first level is joined, to the shape button.
				AddConnection(_buttonInfo.transform, button);
			}

			// if higher, ie 3-5, we track them pushed up by an offset
			if(locked.Contains(level)) 
			{
				lockedButtons.Add(button);
			}

			// track bounds for scrolling
			min = Mathf.Min(level.x + offset, min);
			max = Mathf.Max(level.x + offset, max);

			// lookup
			_buttonLookup.Add(level, button);           
		}

		// levels
		foreach(KeyValuePair<LevelVO, ComponentLevelButtonFlat> entry in _buttonLookup)
		{
			// unpack
			ComponentLevelButtonFlat button = entry.Value;
			LevelVO level = entry.Key;
			bool shapeSeen = PlayerController.HasSeenShape(level.worldID);
			bool levelIsUnlocked = PlayerController.IsLevelUnlocked(level);
			bool levelComplete = PlayerController.IsLevelComplete(level);

			// are locked?
			bool shapeUnlocked = (level.worldIndex > 0 || shapeSeen || _buttonInfo == null);
			bool isUnlocked = (!locked.Contains(level) && levelIsUnlocked && shapeUnlocked);

			// are available for connection?
			bool isAvailable = (offset == 0 || shapeUnlocked);

			// setup
			button.Setup(level, world.buttonColor, isUnlocked, isAvailable, this, levelIsUnlocked, levelComplete);
			button.button.ButtonPressedEvent += HandleLevel;

			// records
			if(!levelComplete && levelIsUnlocked && shapeSeen) 
			{
				_particleButtons.Add(button);
			}
		}

		// set bounds
		width = Mathf.Abs(max - min);
		spacing = 250f;
		containerUnlocked.transform.localPosition = new Vector3 (-min, 0f, 0f);

		if (ApplicationController.IsHighDPIAssets) {
			connectionMaterial.SetTexture ("_MainTex", Resources.Load<Texture2D> ("Textures/Game/Signals@2x"));
		} else {
			connectionMaterial.SetTexture ("_MainTex", Resources.Load<Texture2D> ("Textures/Game/Signals"));
		}

		// setup connections
		BuildConnectionMesh();

		// fx
		_fxParticles = (Instantiate(prefabParticles) as Transform).particleSystem;
		_fxParticles.transform.parent = transform;
		_fxParticles.transform.localPosition = Vector3.zero;
		_fxParticles.startColor = world.buttonColor;
		_fxParticles.transform.FindChild("GlowParticles").particleSystem.startColor = world.buttonColor;
	}


	protected void OnEnable()
	{
		// Started by name so OnDisable can stop it by the same name; OnEnable can run before
		// Setup, so the coroutine waits on its null checks.
		StartCoroutine("UpdateColors");
	}


	protected void OnDisable()
	{
		StopCoroutine("UpdateColors");
	}


	public int particleButtonsCount
	{
		get { return _particleButtons.Count; }
	}


	public void PlayButtonParticles(int index)
	{	
		if(index < _particleButtons.Count) {
			_particleButtons[index].PlayParticles(_fxParticles, 0f, true);
		}
	}


	/// <summary>
	/// Needs a Setup with IsUnlocked false, since it uses _lock and the _buttonStart chosen then.
	/// Runs about 3.8 s: 2.1 s for the lock and stars, then 1.7 s for the title animation.
	/// </summary>
	public IEnumerator PlayUnlock()
	{
		// turn off lock
		_lock.Unlock();

		// stars get the target
		OverlayStars overlayStars = FindObjectOfType<OverlayStars>();
		overlayStars.UnlockStars(_lock.star.transform.position);
		_buttonStart.gameObject.SetActive(true);

		// hide title to start
		_spriteIcon.color = UtilsColor.SetAlpha(_spriteIcon.color, 0);
		_textWorld.color = UtilsColor.SetAlpha(_textWorld.color, 0);
		_textWorld.Commit();
		_textWorld.GetComponent<tk2dAlphaAnimation>().alpha = 0;
		_spriteIcon.GetComponent<tk2dAlphaAnimation>().alpha = 0;
		yield return new WaitForSeconds(2.1f);

		// animate in title
		_textWorld.gameObject.SetActive(true);
		_spriteIcon.gameObject.SetActive(true);
		_containerTitle.animation.Play();
		yield return new WaitForSeconds(1.7f);
	}


	private IEnumerator UpdateColors()
	{
		// colors work against lowest fps
		float delay = 1f / 30f;
		while(true)
		{
			// rebuild colors
			if(_connections != null && _colors != null)
			{
				// vi steps by four per connection, matching the quad layout from
				// BuildConnectionMesh, so _colors must be sized for the current connection count.
				int i = 0, l = _connections.Count, vi = 0;
				while(i < l)
				{
					ComponentLevelButtonFlat to = _connections[i].to;
					_colors[vi] = to.connectionColor;
					_colors[vi + 1] = to.connectionColor;
					_colors[vi + 2] = to.connectionColor;
					_colors[vi + 3] = to.connectionColor; 
					vi += 4;
					i ++;
				}
				_connectionMesh.colors32 = _colors;
			}

			yield return new WaitForSeconds(delay);
		}
	}


	/// <summary>
	/// Connections reach the mesh only if added before BuildConnectionMesh runs in Setup.
	/// </summary>
	public void AddConnection(Transform from, ComponentLevelButtonFlat to)
	{
		// save target, color and x position
		ConnectionVO c = new ConnectionVO(from, to);
		_connections.Add(c);
	}


	/// <summary>
	/// Returns null and logs a warning for a level not placed in Setup.
	/// </summary>
	public ComponentLevelButtonFlat GetButtonForLevel(LevelVO level)
	{
		if(_buttonLookup.ContainsKey(level)) {
			return _buttonLookup[level];
		}
		else {
			Debug.LogWarning("Level button not found: " + level.id);
			return null;
		}
	}


	class ConnectionVO
	{
		public Transform from;
		public ComponentLevelButtonFlat to;

		public ConnectionVO(Transform from, ComponentLevelButtonFlat to)
		{
			this.from = from;
			this.to = to;
		}
	}


	/// <summary>
	/// Builds one quad per connection from four vertices, four UVs, four colours and six indices,
	/// so connection i owns vertices 4i to 4i+3.
	/// </summary>
	private void BuildConnectionMesh()
	{
		// mesh setup
		int i = 0, l = _connections.Count;
		Vector3[] vertices = new Vector3[l * 4];
		Vector2[] uvs = new Vector2[l * 4];
		int[] indices = new int[l * 6];
		_colors = new Color32[l * 4];

		// build
		float thickness = 7f;
		int uvRow = 7;
		int vertexIndex = 0, indexIndex = 0;
		for(; i < l; i++)
		{
			// unpack
			Transform from = _connections[i].from;
			ComponentLevelButtonFlat to = _connections[i].to;
			Vector3 p1 = from.localPosition;
			Vector3 p2 = to.transform.localPosition;

			// align
			p1.z = 10;
			p2.z = 10;

			// corners
			Rect rect = new Rect(p1.x - ComponentLevelSet.kRectSize, p1.y - ComponentLevelSet.kRectSize, ComponentLevelSet.kRectSize2, ComponentLevelSet.kRectSize2);
			UtilsMath.RectIntersection(p1, p2, rect, ref p1);
			rect.x = p2.x - ComponentLevelSet.kRectSize;
			rect.y = p2.y - ComponentLevelSet.kRectSize;
			UtilsMath.RectIntersection(p1, p2, rect, ref p2);

			// angle
			float angle = Mathf.Atan2(p2.y - p1.y, p2.x - p1.x) + Mathf.PI / 2;
			Vector3 offset = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0) * 4; // slight overlap for continuity between sections of different angles
			Vector3 thick = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0) * thickness;

			// verts
			vertices[vertexIndex] = p1 + thick + offset;
			vertices[vertexIndex+1] = p2 + thick + offset;
			vertices[vertexIndex+2] = p1 - thick + offset;
			vertices[vertexIndex+3] = p2 - thick + offset;

			// uvs
			float vSignalBottom = 1 - (0.0546875f * uvRow);
			float vSignalTop = 1 - (0.0546875f * (uvRow + 1));
			uvs[vertexIndex] = new Vector2(0, vSignalBottom);
			uvs[vertexIndex+1] = new Vector2(1, vSignalBottom);
			uvs[vertexIndex+2] = new Vector2(0, vSignalTop);
			uvs[vertexIndex+3] = new Vector2(1, vSignalTop);

			// colours
			_colors[vertexIndex] = to.connectionColor;
			_colors[vertexIndex+1] = to.connectionColor;
			_colors[vertexIndex+2] = to.connectionColor;
			_colors[vertexIndex+3] = to.connectionColor;

			// indices
			indices[indexIndex] = vertexIndex;
			indices[indexIndex+1] = vertexIndex+1;
			indices[indexIndex+2] = vertexIndex+2;
			indices[indexIndex+3] = vertexIndex+1;
			indices[indexIndex+4] = vertexIndex+3;
			indices[indexIndex+5] = vertexIndex+2;

			// offset
			vertexIndex += 4;
			indexIndex += 6;
		}

		// mesh
		_connectionMesh = new Mesh();
		_connectionMesh.vertices = vertices;
		_connectionMesh.uv = uvs;
		_connectionMesh.colors32 = _colors;
		_connectionMesh.triangles = indices;
		GetComponent<MeshFilter>().mesh = _connectionMesh;
	}



	private void HandleLevel(tk2dButton source)
	{
		// The pressed tk2dButton must share its object with a ComponentLevelButtonFlat; nothing is
		// raised without subscribers.
		ComponentLevelButtonFlat b = source.GetComponent<ComponentLevelButtonFlat>();
		LevelVO level = b.level;
		if(EventLevelSelected != null) EventLevelSelected(level, b);

	}


	private void HandleShape(tk2dButton source)
	{
		ComponentLevelButtonFlat b = source.GetComponent<ComponentLevelButtonFlat>();
		WorldVO world = b.world;
		if(EventShapeSelected != null) EventShapeSelected(world, b);
	}




}
