/*
 * Draws a coloured hexagonal outline around a signal block as a ribbon mesh, which is submitted
 * with Graphics.DrawMesh every frame. SetupDisplay picks the colour for the block's group and
 * builds the mesh. UpdatePosition rebuilds the mesh in GUI space whenever the display moves or
 * resizes. The mesh is created in Awake and released in OnDestroy.
 */
using UnityEngine;
using System.Collections;

[ExecuteInEditMode]
[RequireComponent(typeof(SignalBlockHexagon))]
public class SignalBlockHexagonDisplay : AbstractElementDisplay {

	public Material testMaterial;
	
	private SignalBlockHexagon _signalBlock; 
	private Mesh _mesh;
	private Color32 _color;

	protected void Awake() {
		_mesh = new Mesh();
		_signalBlock = GetComponent<SignalBlockHexagon>();
	}

	protected void OnDestroy() {
		if (Application.isEditor && !Application.isPlaying) {
			// Outside play mode Unity does not allow Destroy, so the mesh is freed with
			// DestroyImmediate there.
			DestroyImmediate(_mesh);
		} else {
			Destroy(_mesh);
		}
		_mesh = null;
		_signalBlock = null;
	}

	protected void Update() {
		// Nothing is drawn until SetupDisplay has assigned gameDisplay.
		if (gameDisplay != null) {
			Graphics.DrawMesh(_mesh, Matrix4x4.identity, gameDisplay.signals.material, gameObject.layer);
		}
	}

	public override void UpdatePosition(bool resized = false) {
		CreateOutline();
	}

	public override void UpdateDisplay(Hashtable props, bool prewarm) { 
		
	}

	public override void SetupDisplay(GameDisplay display) {
		base.SetupDisplay(display);
		_color = GameDefs.GetColorForGroup(_signalBlock.blockGroup);
		CreateOutline();
	}

	private void CreateOutline() {
		// One texture repeat spans texScale GUI units, so dividing the running perimeter by it
		// tiles the texture along the outline.
		float texScale = gameDisplay.GetGUIPixelLength(SignalRenderer.kFramesWidth);
		float outlineLength = gameDisplay.GetGUIPixelLength(14);
		float textureStart = 130f / 256f;
		float textureEnd = 102f / 256f;

		// There are two vertices at each of the 6 corners (12 in all) and two triangles per side
		// (36 indices).
		Vector3[] vertices = new Vector3[12];
		Vector2[] uvs = new Vector2[12];
		Color32[] colors = new Color32[12];
		int[] tris = new int[36];
		
		var pos = transform.position;
		// When the block is flipped, every corner direction turns by 90 degrees.
		var offset = _signalBlock.flip ? 90 : 0;

		float length = 0;
		var vi = 0;
		var ti = 0;
		for (var i = 0; i < 6; i++) {
			var p1 = gameDisplay.GetGUIPosition(pos+_signalBlock.points[i%6], false);
			var p2 = gameDisplay.GetGUIPosition(pos+_signalBlock.points[(i+1)%6], false);
			p1.z = 60;
			p2.z = 60;

			// This is the corner's outward direction in radians, for example corner 2 unflipped
			// gives 120 degrees.
			var ang = (offset + 60 * i) * Mathf.Deg2Rad;

			vertices[vi] = p1 + new Vector3(Mathf.Cos(ang) * outlineLength, Mathf.Sin(ang) * outlineLength, 0);
			vertices[vi+1] = p1 - new Vector3(Mathf.Cos(ang) * outlineLength, Mathf.Sin(ang) * outlineLength, 0);

			uvs[vi] = new Vector2(length/texScale, textureStart);
			uvs[vi+1] = new Vector2(length/texScale, textureEnd);

			// The perimeter grows only after the UVs are set, so corner i gets the length up to
			// itself.
			length += Vector2.Distance(p1, p2);
			
			colors[vi] = _color;
			colors[vi+1] = _color;
			tris[ti] = vi;
			tris[ti+1] = vi+1;
			// The %12 wraps the last side back to vertices 0 and 1 to close the loop: at i=5,
			// vi=10 gives triangles 10,11,0 and 11,1,0.
			tris[ti+2] = (vi+2)%12;
			tris[ti+3] = vi+1;
			tris[ti+4] = (vi+3)%12;
			tris[ti+5] = (vi+2)%12;

			ti += 6;
			vi += 2;
		}

		_mesh.Clear(false);
		_mesh.vertices = vertices;
		_mesh.triangles = tris;
		_mesh.colors32 = colors;
		_mesh.uv = uvs;
	}
}
