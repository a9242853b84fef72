/*
 * Draws a signal-blocking circle as a coloured, textured ring mesh in GUI space. SetupDisplay
 * fixes the group colour and builds the mesh, UpdatePosition rebuilds it, and Update submits it
 * every frame with Graphics.DrawMesh, using the signals material and an identity matrix because
 * the vertices are already in GUI coordinates.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(SignalBlockCircle))]
[ExecuteInEditMode]
public class SignalBlockCircleDisplay : AbstractElementDisplay {
	public Material testMaterial;

	// Components
	private SignalBlockCircle _signalBlock;
	private Mesh _mesh;

	// Variables
	private Color32 _color;

	protected void Awake() {
		_mesh = new Mesh();
		_signalBlock = GetComponent<SignalBlockCircle>();
	}

	protected void OnDestroy() {
		// This component runs in the editor, and Destroy is not allowed outside play mode, so edit
		// mode uses DestroyImmediate.
		if (Application.isEditor && !Application.isPlaying) {
			GameObject.DestroyImmediate(_mesh);
		}
		else {
			GameObject.Destroy(_mesh);
		}
		_mesh = null;
		_signalBlock = null;
	}

	protected void Update() {
		if (gameDisplay != null) {
			Graphics.DrawMesh(_mesh, Matrix4x4.identity, gameDisplay.signals.material, gameObject.layer);
		}
	}

	public override void UpdatePosition(bool resized = false) {
		CreateOutline();
	}

	// Display
	public override void UpdateDisplay(Hashtable props, bool prewarm)  {
		
	}
	
	public override void SetupDisplay(GameDisplay display) {
		base.SetupDisplay(display);

		_color = GameDefs.GetColorForGroup(_signalBlock.blockGroup, 1f);

		CreateOutline();
	}

	private void CreateOutline() {
		float texSize = gameDisplay.GetGUIPixelLength(SignalRenderer.kFramesWidth); // In GUI land we assume we are mapped perfectly 1:1 with the renderer
		float thickPx = gameDisplay.GetGUIPixelLength(14f);
		float v0 = 0.5078125f;
		float v1 = 0.3984375f;
		
		float r = gameDisplay.GetGUILength(_signalBlock.radius);
		float fullCircumference = 2f * Mathf.PI * r;
		
		// The segment count follows the on-screen circumference with a floor of 40; e.g. r = 100
		// gives 628.3 / 8 ≈ 79 segments, while r = 30 gives 24, raised to 40.
		int step = Mathf.Max(Mathf.RoundToInt(fullCircumference / 8f), 40);
		int vertCount = (step+1)*2; // 2 per segment, one extra, because
		int tricount = step * 6; //  *3 for each face
		
		Vector3[] vertices = new Vector3[vertCount];
		Vector2[] uvArray = new Vector2[vertCount];
		Color32[] colorArray = new Color32[vertCount];
		int[] faces = new int[tricount];

		Vector3 center = gameDisplay.GetGUIPosition(transform.position);

		float degrees = 0f;
		float stepDegrees = 360f / step;

		float t = 0f; // texture span
		
		// build vertices/uv/triangles
		int vi = 0;
		int fi = 0;
		int i = 0;
		// The loop runs step + 1 times; the last pair lands back at 360° on the first pair's
		// position but keeps its own u, closing the ring while the texture coordinate keeps
		// running.
		while(i <= step) {
			float a = degrees * Mathf.Deg2Rad;
			float b = (degrees+stepDegrees) * Mathf.Deg2Rad;
			
			Vector3 a0 = center + new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * r, 0f);
			Vector3 b0 = center + new Vector3(Mathf.Cos(b) * r, Mathf.Sin(b) * r, 0f);
			
			a0.z = 60f;
			b0.z = 60f;
			
			float angle = Mathf.Atan2(b0.y - a0.y, b0.x - a0.x);
			// Offsets are perpendicular to the chord toward the next point, thickPx to each side,
			// so the band is 2·thickPx wide.
			float outx = Mathf.Cos(angle + Mathf.PI / 2.0f) * thickPx;
			float outy = Mathf.Sin(angle + Mathf.PI / 2.0f) * thickPx;
			
			vertices[vi+0] = a0 + new Vector3(outx,  outy, 0f);
			vertices[vi+1] = a0 - new Vector3(outx,  outy, 0f);
			
			uvArray[vi+0] = new Vector2(t / texSize, v0);
			uvArray[vi+1] = new Vector2(t / texSize, v1);
			
			colorArray[vi+0] = _color;
			colorArray[vi+1] = _color;
			
			// Faces start at the second pair, each joining the previous pair to this one with two
			// triangles.
			if (i > 0) {
				faces[fi+0] = vi-2;
				faces[fi+1] = vi+0;
				faces[fi+2] = vi-1;

				faces[fi+3] = vi+0;
				faces[fi+4] = vi+1;
				faces[fi+5] = vi-1;
				
				fi += 6;
			}
			
			vi += 2;
			// u advances by chord length over texSize, so the texture repeats along the ring by
			// screen distance instead of stretching.
			t += Vector2.Distance(a0, b0);
			
			degrees += stepDegrees;
			++i;
		}
		
		_mesh.Clear(false);
		_mesh.vertices = vertices;
		_mesh.triangles = faces;
		_mesh.colors32 = colorArray;
		_mesh.uv = uvArray;
	}
}
