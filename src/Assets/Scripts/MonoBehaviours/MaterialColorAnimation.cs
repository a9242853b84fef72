/*
 * Every frame, in edit mode as well as play mode, writes the color field into the "_Color"
 * property of each target renderer's material.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MaterialColorAnimation : MonoBehaviour 
{
	public Color color;
	public Renderer[] targets;
	
	protected void Update () 
	{
		if( targets == null ) return;
		for (int i = 0, imax = targets.Length; i < imax; i++) 
		{
			Renderer target = targets[i];
			// Outside play mode the shared material is edited; in play mode each renderer uses its
			// own material instance.
			Material mat = Application.isEditor && !Application.isPlaying ? target.sharedMaterial : target.material;
			mat.SetColor( "_Color", color );
		}
	}
}
