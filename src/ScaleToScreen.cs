/*
 * Sets the sliced sprite to the screen's pixel size divided by ApplicationController.scale at
 * Start, in edit mode too.
 */
using UnityEngine;

[RequireComponent(typeof(tk2dSlicedSprite))]
[ExecuteInEditMode]
public class ScaleToScreen : MonoBehaviour 
{
	protected void Start()
	{
		tk2dSlicedSprite slicedSprite = GetComponent<tk2dSlicedSprite>();
			
		slicedSprite.dimensions = new Vector2(Camera.main.pixelWidth / ApplicationController.scale, Camera.main.pixelHeight / ApplicationController.scale);
	}
}
