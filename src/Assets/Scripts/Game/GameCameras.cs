/*
 * Finds four child cameras by fixed names and exposes them. Start links the front GUI camera's
 * tk2dCamera settings to the main camera's and, when an ApplicationController exists, makes the
 * back GUI camera clear depth only. ToggleEnabled switches all four cameras together.
 */
using UnityEngine;

public class GameCameras : MonoBehaviour {
	public Camera cameraGame { get; private set; }
	public Camera cameraGUIBack { get; private set; }
	public Camera cameraGUIFront { get; private set; }
	public Camera cameraGameParticles { get; private set; }

	protected void Awake() {
		// The lookup runs once, even when ToggleEnabled triggers it before Unity calls Awake.
		if(cameraGame != null) return;

		cameraGame = transform.FindChild("CameraGame").camera;
		cameraGUIBack = transform.FindChild("CameraGameGUIBack").camera;
		cameraGUIFront = transform.FindChild("CameraGameGUIFront").camera;
		cameraGameParticles = transform.FindChild("CameraGameParticles").camera;
	}

	protected void Start() {
		if(Camera.main != null) {
			tk2dCamera tk2dc = cameraGUIFront.GetComponent<tk2dCamera>();
			tk2dc.InheritConfig = Camera.main.GetComponent<tk2dCamera>();
		}

		if(Object.FindObjectOfType<ApplicationController>() != null) {
			// Clearing only depth lets images from lower-depth cameras show through behind the
			// GUI.
			cameraGUIBack.clearFlags = CameraClearFlags.Depth;
		}
	}

	public void ToggleEnabled(bool enabled) {
		if(cameraGame == null) Awake();
		cameraGame.enabled = enabled;
		cameraGUIBack.enabled = enabled;
		cameraGUIFront.enabled = enabled;
		cameraGameParticles.enabled = enabled;
	}
}
