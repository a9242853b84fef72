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
		// The prefab assets are changed here, before anything instantiates them, so every view and
		// tutorial made later in the run carries the changes.
		RegisterViews();
		BuildPrefabs();
		BuildTutorials();

		// Main camera (tk2d, pixel units) with the overlay blur
		GameObject cameraMain = new GameObject("Main Camera");
		cameraMain.tag = "MainCamera";
		Camera camera = cameraMain.AddComponent<Camera>();
		camera.orthographic = true;
		// Half the screen height makes one world unit one pixel. A 768-pixel-high screen gives
		// 384.
		camera.orthographicSize = Screen.height * 0.5f;
		camera.transform.position = new Vector3(0, 0, -10);
		cameraMain.AddComponent<tk2dCamera>().CameraSettings.orthographicType = tk2dCameraSettings.OrthographicType.PixelsPerMeter;
		ScreenBlur blur = cameraMain.AddComponent<ScreenBlur>();
		blur.renderCameras = new Camera[] { camera };
		blur.blurMaterial = Resources.Load<Material>("Materials/MaterialBlur");
		blur.renderMaterial = Resources.Load<Material>("Materials/MaterialBlurRender");

		// Each controller gets its own GameObject, and its Awake runs inside AddComponent. A
		// component added later can count on the earlier ones having woken.
		GameDefs defs = Add<GameDefs>();
		defs.levelSelect1 = UtilsColor.RGB255(40, 44, 58);
		defs.levelSelect2 = UtilsColor.RGB255(12, 14, 22);
		ApplicationController controller = Add<ApplicationController>();
		Add<DataController>();
		// Reads DataController.resourceLookup, so it must stay after DataController is added.
		RegisterElements();
		Add<CopyController>();
		Add<AnalyticsController>();
		Add<KongregateAPI>();
		Add<PlayerController>();
		Add<AudioController>();
		AddMenuAudio();
		GameAudio gameAudio = Add<GameAudio>();
		gameAudio.taps = new AudioClip[] { Clip("Audio/Events/tap-a"), Clip("Audio/Events/tap-b") };
		gameAudio.pulses = new AudioClip[] { Clip("Audio/Events/pulse") };
		Add<IntroAudio>();
		Add<BackgroundRenderer>();
		BuildTrophies();

		// The start-up scene stays through the level's scene changes
		foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>()) {
			if (t.parent == null) {
				UnityEngine.Object.DontDestroyOnLoad(t.gameObject);
			}
		}

		// Requested last, once every controller and prefab above is in place.
		controller.RequestLocation("Startup");
		return controller;
	}

	/// <summary>
	/// Each component sits on a GameObject named after its type, e.g. "GameAudio", so
	/// GameObject.Find reaches it by that name.
	/// </summary>
	private static T Add<T> () where T : Component
	{
		return new GameObject(typeof(T).Name).AddComponent<T>();
	}

	/// MenuAudio with its inspector clips, set before its Awake hands the map loops to their sources
	private static void AddMenuAudio ()
	{
		GameObject go = new GameObject("MenuAudio");
		// Kept inactive until every clip is set, so the Awake that runs on SetActive(true) sees
		// them.
		go.SetActive(false);
		MenuAudio menuAudio = go.AddComponent<MenuAudio>();
		menuAudio.loopTelegraph = Clip(MenuAudio.kMenuLoops + "1 - telegraph");
		menuAudio.loopTelephone = Clip(MenuAudio.kMenuLoops + "2 - telephone");
		menuAudio.loopComputer = Clip(MenuAudio.kMenuLoops + "3 - computer");
		menuAudio.loopBroadcast = Clip(MenuAudio.kMenuLoops + "4 - broadcast");
		menuAudio.loopSatellite = Clip(MenuAudio.kMenuLoops + "5 - satellite");
		menuAudio.loopCellular = Clip(MenuAudio.kMenuLoops + "6 - cellular");
		menuAudio.loopAdvanced = Clip(MenuAudio.kMenuLoops + "7 - advanced");
		menuAudio.loopTrophy1 = Clip(MenuAudio.kTrophyLoopAssets + "blue-trophy");
		menuAudio.loopTrophy2 = Clip(MenuAudio.kTrophyLoopAssets + "gold-trophy");
		menuAudio.loopLocked = Clip(MenuAudio.kMenuLoops + "locked");
		menuAudio.unlock = Clip("Audio/Events/unlock");
		menuAudio.starAward = Clip("Audio/Events/star-award");
		menuAudio.levelStart = Clip("Audio/Events/level-start");
		menuAudio.prompt = Clip("Audio/Events/prompt");
		menuAudio.overlayIn = Clip("Audio/Events/overlay-in");
		menuAudio.swipe = Clip("Audio/Events/swipe");
		go.SetActive(true);
	}

	/// <summary>
	/// Resources.Load gives null for a path with no clip, and the field is then left null.
	/// </summary>
	private static AudioClip Clip (string path)
	{
		return Resources.Load<AudioClip>(path);
	}

	/// The component that each view and overlay prefab holds
	private static void RegisterViews ()
	{
		Type[] locations = { typeof(ViewStartup), typeof(ViewTitle), typeof(ViewLevelSelect), typeof(ViewShapeWeb), typeof(ViewShapeMobile), typeof(ViewGame) };
		foreach (Type type in locations) {
			// Each view type must declare a static LOCATION field (OVERLAY below). Otherwise
			// GetField gives null and the call throws.
			StandIn.RegisterPrefab("Prefabs/View/Locations/" + type.GetField("LOCATION").GetValue(null), type);
		}
		Type[] overlays = { typeof(OverlayGameGUI), typeof(OverlayResultsWeb), typeof(OverlayStars), typeof(OverlayOptions), typeof(OverlayAbout), typeof(OverlayHelp), typeof(OverlaySettings), typeof(OverlayLevelComplete), typeof(OverlayGameComplete) };
		foreach (Type type in overlays) {
			StandIn.RegisterPrefab("Prefabs/View/Overlays/" + type.GetField("OVERLAY").GetValue(null), type);
		}
		// Changes the prefab asset itself, so every OverlayLevelComplete made from it in this run
		// has setStarsText on. The other overlays keep the prefab's value.
		Resources.Load<GameObject>("Prefabs/View/Overlays/" + OverlayLevelComplete.OVERLAY).GetComponent<OverlayComplete>().setStarsText = true;
	}

	/// What the code counts in a prefab: a receiver's model holds one cube per unit it can receive;
	/// what it hits: the title's settings collider has a size
	private static void BuildPrefabs ()
	{
		// Receiver models 1 to 5, each looked up for Cube0 up to one below its number.
		// PrefabReceiverCubes3 is looked up for Cube0, Cube1 and Cube2.
		for (int i = 1; i <= 5; i++) {
			Transform cubes = UtilsGeneric.LoadTransform("Prefabs/Game/Models/PrefabReceiverCubes" + i);
			for (int j = 0; j < i; j++) {
				cubes.FindChild("Cube" + j);
			}
		}
		// The title's hidden settings spot: a box in the upper left corner
		UtilsGeneric.LoadTransform("Prefabs/View/Locations/Title").FindChild("Anchor (UpperLeft)").FindChild("ButtonSettings").gameObject.AddComponent<BoxCollider>().size = new Vector3(100, 100, 1);
		// The map's scrollbar sits at the lower left, right of the home button, and is hit through the box collider of its bar;
		// the trophy panel's labels take the taps on an owned trophy
		Transform levelSelect = UtilsGeneric.LoadTransform("Prefabs/View/Locations/LevelSelect");
		Transform lowerLeft = levelSelect.FindChild("Anchor (LowerLeft)");
		// The scroll bar's local position below counts from this anchor, so the anchor must pin to
		// the lower left.
		lowerLeft.GetComponent<tk2dCameraAnchor>().AnchorPoint = tk2dBaseSprite.Anchor.LowerLeft;
		Transform scrollBar = lowerLeft.FindChild("ContainerScrollBar");
		scrollBar.localPosition = new Vector3(60, 20, 0);
		scrollBar.FindChild("SpriteBar").gameObject.AddComponent<BoxCollider>();
		foreach (string label in new string[] { "TextNetworks", "TextStars" }) {
			levelSelect.FindChild("prefabTrophies/" + label).gameObject.AddComponent<BoxCollider>().size = new Vector3(400, 200, 1);
		}
	}

	/// The map's two trophies (each Off, Appear, Normal) and the camera that renders them, shown by ComponentTrophyPanel
	private static void BuildTrophies ()
	{
		Transform container = new GameObject("ContainerTrophies").transform;
		foreach (string name in new string[] { "TrophyNetworks", "TrophyStars" }) {
			Transform trophy = Child(container, name);
			foreach (string state in new string[] { "Off", "Appear", "Normal" }) {
				Child(trophy, state);
			}
			// Both trophies and the trophy camera start inactive, after their states are made
			// under them.
			trophy.gameObject.SetActive(false);
		}
		Transform cameraTrophies = Child(container, "CameraTrophies");
		cameraTrophies.gameObject.AddComponent<Camera>();
		cameraTrophies.position = new Vector3(0, 0, -10);
		cameraTrophies.gameObject.SetActive(false);
	}

	private static Transform Child (Transform parent, string name)
	{
		Transform child = new GameObject(name).transform;
		child.parent = parent;
		return child;
	}

	/// The tutorial prefabs (a level names its own in Data/levelStructure, the results overlay opens PrefabTutorialResult):
	/// the hand hints' sprites, the overlay's masks and tooltips, the copy ids and label set in the inspector
	private static void BuildTutorials ()
	{
		Transform create = BuildTutorial("PrefabTutorialSignalsCreate", typeof(TutorialSignalsCreate));
		create.FindChild("FingerDrag").gameObject.AddComponent<tk2dSprite>();
		create.FindChild("MouseDrag").gameObject.AddComponent<tk2dSprite>();
		Transform remove = BuildTutorial("PrefabTutorialSignalsRemove", typeof(TutorialSignalsRemove));
		remove.FindChild("FingerTap").gameObject.AddComponent<tk2dSprite>();
		remove.FindChild("MouseTap").gameObject.AddComponent<tk2dSprite>();

		Type[] overlays = { typeof(TutorialInformation), typeof(TutorialLoop), typeof(TutorialSwapper), typeof(TutorialTransceiver), typeof(TutorialBonus), typeof(TutorialResults) };
		foreach (Type type in overlays) {
			// The results prefab is PrefabTutorialResult, without the final s. Every other prefab
			// is "Prefab" plus the type name.
			Transform prefab = BuildTutorial(type == typeof(TutorialResults) ? "PrefabTutorialResult" : "Prefab" + type.Name, type);
			// TutorialLoop gives "Loop", so the copy ids are "tutorialLoopHeader" and
			// "tutorialLoopBody".
			string name = type.Name.Substring("Tutorial".Length);
			// Every type in the list must derive from TutorialWithOverlay, or the cast throws.
			TutorialWithOverlay tutorial = (TutorialWithOverlay)prefab.gameObject.GetComponent(type);
			tutorial.tooltipHeaderID = "tutorial" + name + "Header";
			tutorial.tooltipBodyID = "tutorial" + name + "Body";
			// Only the bonus and results tutorials get destroy set. The others are set to false.
			tutorial.destroy = type == typeof(TutorialBonus) || type == typeof(TutorialResults);
			prefab.FindChild("TutorialOverlay").gameObject.AddComponent<TutorialOverlayRenderer>().transform.FindChild("Masks").FindChild("SpriteMask").gameObject.AddComponent<tk2dSprite>();
			BuildTooltip(prefab.FindChild("TutorialTooltip"));
			// The second stage: its tooltip (found once the first is hidden) and its mask over a HUD button
			if (type.GetField("tooltip2HeaderID") != null) {
				type.GetField("tooltip2HeaderID").SetValue(tutorial, "tutorial" + name + "Header2");
				type.GetField("tooltip2BodyID").SetValue(tutorial, "tutorial" + name + "Body2");
				prefab.FindChild("TutorialOverlay").FindChild("Masks").FindChild("SpriteMask2").gameObject.AddComponent<tk2dSprite>();
				BuildTooltip(prefab.FindChild("TutorialTooltip2"));
			}
		}
		UtilsGeneric.LoadTransform("Prefabs/Game/Tutorials/PrefabTutorialInformation").FindChild("TextLabelInformation").GetComponent<tk2dTextMesh>().text = "INFORMATION";
	}

	/// A tooltip's frame has a box to tap
	private static void BuildTooltip (Transform tooltip)
	{
		tooltip.gameObject.AddComponent<TutorialToolip>();
		tooltip.FindChild("SpriteFrameFill").gameObject.AddComponent<BoxCollider>();
	}

	private static Transform BuildTutorial (string name, Type type)
	{
		StandIn.RegisterPrefab("Prefabs/Game/Tutorials/" + name, type);
		return UtilsGeneric.LoadTransform("Prefabs/Game/Tutorials/" + name);
	}

	/// The element prefabs named in Data/elementPrefabs hold the element's display (which requires the element),
	/// or the element itself where it has no display
	private static void RegisterElements ()
	{
		foreach (DictionaryEntry entry in DataController.resourceLookup) {
			// The display type wins. The key's own type is tried only when "<key>Display" is not
			// found. Type.GetType with a bare name searches only this assembly and mscorlib, and a
			// key matching neither is skipped.
			Type type = Type.GetType(entry.Key + "Display") ?? Type.GetType((string)entry.Key);
			if (type != null) {
				StandIn.RegisterPrefab("Prefabs/Game/Elements/" + entry.Value, type);
			}
		}
	}
}
