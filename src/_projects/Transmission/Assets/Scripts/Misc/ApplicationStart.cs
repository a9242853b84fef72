using System;
using System.Collections;
using UnityEngine;

/// Builds the start-up scene in code (the scene file is not part of the scripts): the camera, the
/// controllers and services in the order their Awake calls need, the prefab of every view and element,
/// then requests the first location, "Startup".
public static class ApplicationStart
{
	public static ApplicationController Build ()
	{
		RegisterViews();
		BuildPrefabs();

		// Main camera (tk2d, pixel units) with the overlay blur
		GameObject cameraMain = new GameObject("Main Camera");
		cameraMain.tag = "MainCamera";
		Camera camera = cameraMain.AddComponent<Camera>();
		camera.orthographic = true;
		camera.orthographicSize = Screen.height * 0.5f;
		camera.transform.position = new Vector3(0, 0, -10);
		cameraMain.AddComponent<tk2dCamera>();
		ScreenBlur blur = cameraMain.AddComponent<ScreenBlur>();
		blur.renderCameras = new Camera[] { camera };
		blur.blurMaterial = Resources.Load<Material>("Materials/MaterialBlur");
		blur.renderMaterial = Resources.Load<Material>("Materials/MaterialBlurRender");

		Add<GameDefs>();
		ApplicationController controller = Add<ApplicationController>();
		Add<DataController>();
		RegisterElements();
		Add<CopyController>();
		Add<AnalyticsController>();
		Add<KongregateAPI>();
		Add<PlayerController>();
		Add<AudioController>();
		Add<MenuAudio>();
		Add<GameAudio>();
		Add<IntroAudio>();
		Add<BackgroundRenderer>();

		controller.RequestLocation("Startup");
		return controller;
	}

	private static T Add<T> () where T : Component
	{
		return new GameObject(typeof(T).Name).AddComponent<T>();
	}

	/// The component that each view and overlay prefab holds
	private static void RegisterViews ()
	{
		Type[] locations = { typeof(ViewStartup), typeof(ViewTitle), typeof(ViewLevelSelect), typeof(ViewShapeWeb), typeof(ViewShapeMobile), typeof(ViewGame) };
		foreach (Type type in locations) {
			StandIn.RegisterPrefab("Prefabs/View/Locations/" + type.GetField("LOCATION").GetValue(null), type);
		}
		Type[] overlays = { typeof(OverlayGameGUI), typeof(OverlayResultsWeb), typeof(OverlayStars), typeof(OverlayOptions), typeof(OverlayAbout), typeof(OverlayHelp), typeof(OverlayLevelComplete), typeof(OverlayGameComplete) };
		foreach (Type type in overlays) {
			StandIn.RegisterPrefab("Prefabs/View/Overlays/" + type.GetField("OVERLAY").GetValue(null), type);
		}
		Resources.Load<GameObject>("Prefabs/View/Overlays/" + OverlayLevelComplete.OVERLAY).GetComponent<OverlayComplete>().setStarsText = true;
	}

	/// What the code counts in a prefab: a receiver's model holds one cube per unit it can receive
	private static void BuildPrefabs ()
	{
		for (int i = 1; i <= 5; i++) {
			Transform cubes = UtilsGeneric.LoadTransform("Prefabs/Game/Models/PrefabReceiverCubes" + i);
			for (int j = 0; j < i; j++) {
				cubes.FindChild("Cube" + j);
			}
		}
	}

	/// The element prefabs named in Data/elementPrefabs hold the element's display (which requires the element),
	/// or the element itself where it has no display
	private static void RegisterElements ()
	{
		foreach (DictionaryEntry entry in DataController.resourceLookup) {
			Type type = Type.GetType(entry.Key + "Display") ?? Type.GetType((string)entry.Key);
			if (type != null) {
				StandIn.RegisterPrefab("Prefabs/Game/Elements/" + entry.Value, type);
			}
		}
	}
}
