/*
 * Draws a straight signal-blocking segment between the SignalBlock's start and end as one
 * coloured, textured quad in GUI space; UpdatePosition rebuilds it and Update draws it each frame
 * with the signals material and an identity matrix.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(SignalBlock))]
[ExecuteInEditMode]
public class SignalBlockDisplay : AbstractElementDisplay  {
	public Material testMaterial = null;

	// Variables
	private Color32 _color;

	// Components
	private SignalBlock _signalBlock;
	private Mesh _mesh;


	protected void Awake() {
		_signalBlock = GetComponent<SignalBlock>();
		_mesh = new Mesh();
	}

	protected void OnDestroy() {
		if (_mesh != null) {
			// Outside play mode Destroy is not allowed, so the editor path uses DestroyImmediate.
			if (Application.isEditor && !Application.isPlaying) {
				GameObject.DestroyImmediate(_mesh);
			}
			else {
				GameObject.Destroy(_mesh);
			}
			_mesh = null;
		}
		_signalBlock = null;
	}
	
	protected void Update() {
		if (gameDisplay != null) {
			Graphics.DrawMesh(_mesh, Matrix4x4.identity, gameDisplay.signals.material, gameObject.layer);
		}
	}

	// Display
	public override void UpdateDisplay(Hashtable props, bool prewarm)  {
		
	}

	public override void UpdatePosition(bool resized = false) {
		Vector3 a = _signalBlock.start;
		Vector3 b = _signalBlock.end;

		// Depth is dropped before projection; CreateLine then sets its own z of 60.
		a.z = 0f;
		b.z = 0f;

		CreateLine(a, b);
	}

	public override void SetupDisplay(GameDisplay display) {
		base.SetupDisplay(display);
		
		_color = GameDefs.GetColorForGroup(_signalBlock.blockGroup, 1f);

		UpdatePosition();
	}


	private void CreateLine(Vector3 start, Vector3 end) {
		// Calls made before a display is set up do nothing, leaving the mesh empty.
		if (gameDisplay == null) {
			return;
		}

		start = gameDisplay.GetGUIPosition(start);
		end = gameDisplay.GetGUIPosition(end);

		start.z = 60f;
		end.z = 60f;
		
		Vector3[] vertices = new Vector3[4];
		Vector2[] uvArray = new Vector2[4];
		Color32[] colorArray = new Color32[4];
		int[] faces = new int[6];
		
		float cap = 0f;
		
		float angle = Mathf.Atan2(end.y - start.y, end.x - start.x);
		
		float thickPx = gameDisplay.GetGUIPixelLength(14f);
		// The quad extends thickPx to each side, perpendicular to the segment.
		float outx = Mathf.Cos(angle + Mathf.PI / 2.0f) * thickPx;
		float outy = Mathf.Sin(angle + Mathf.PI / 2.0f) * thickPx;
		
		float texSize = gameDisplay.GetGUIPixelLength(SignalRenderer.kFramesWidth); // In GUI land we assume we are mapped perfectly 1:1 with the renderer
		float length = Vector3.Distance(start, end);
		
		vertices[0] = start + new Vector3(outx,  outy,  0f); // 00
		vertices[1] = end   + new Vector3(outx,  outy,  0f); // 10
		vertices[2] = start - new Vector3(outx,  outy,  0f); // 01
		vertices[3] = end   - new Vector3(outx,  outy,  0f); // 11
		
		float u_0 = cap / texSize;
		// With cap at 0, uStart is 0 and uEnd is length/texSize for segments shorter than one
		// texture width, else 1; e.g. texSize 256 and length 128 give u_1 = -0.5 and uEnd = 0.5,
		// while length 400 clamps to 1 and stretches the texture.
		float u_1 = (length - (cap + texSize)) / texSize;

		float uStart = u_0 < 0f ? 0f : u_0;
		float uEnd = u_1 > 0f ? 1f : (1f + u_1);


		float v0 = 0.5078125f; // Texcoords from the cube face, we wanna keep it constant
		float v1 = 0.3984375f; // Texcoords from the cube face, we wanna keep it constant

		uvArray[0] = new Vector2( uStart, v0 );
		uvArray[1] = new Vector2( uEnd, v0 );
		uvArray[2] = new Vector2( uStart, v1 );
		uvArray[3] = new Vector2( uEnd, v1 );
		
		colorArray[0] = _color;
		colorArray[1] = _color;
		colorArray[2] = _color;
		colorArray[3] = _color;
		
		// Triangles (0,1,2) and (1,3,2) fill the quad between the +offset edge (0,1) and the
		// -offset edge (2,3).
		faces[0] = 0;
		faces[1] = 1;
		faces[2] = 2;

		faces[3] = 1;
		faces[4] = 3;
		faces[5] = 2;

		_mesh.Clear(false);
		_mesh.vertices = vertices;
		_mesh.triangles = faces;
		_mesh.uv = uvArray;
		_mesh.colors32 = colorArray;
	}
}
