/*
 * Runs one play of a level. OnShowStart sets the background and audio, builds a "Game" object
 * holding the cameras, engine and display, subscribes to the engine's events and loads the level's
 * elements under it. RoutineShow then opens the HUD, waits until it shows, and only then loads the
 * engine. Each signal created or removed is recorded as a timed action on the engine for the
 * analytics session report. On completion, newly met objectives are saved, and either the intro
 * hands over to the title or the results overlay opens.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// The "Level" location (and "GameReload", the same level loaded again): builds the game (engine, display,
/// camera rig), loads the level's elements from Data/Levels, records the player's actions and, when the
/// network is complete, saves the result and shows it.
public class ViewGame : AbstractLocationView
{
    /*****************************************************************************************************/
    // constants

    public const string LOCATION = "Level";

    /*****************************************************************************************************/
    // vars

    private LevelVO _level;
    private GameEngine _engine;
    private GameDisplay _display;
    private Transform _game;

    /*****************************************************************************************************/
    // constructor
    public ViewGame() : base(LOCATION)
    {
    }

    /*****************************************************************************************************/

    protected override void OnShowStart(object data)
    {
        // Data must be a LevelVO; anything else leaves _level null, and the first member access
        // below throws.
        _level = data as LevelVO;
        PlayerController.PlayLevel(_level);
        TrackLocation();

        WorldVO world = DataController.GetWorldForID(_level.worldID);
        FindObjectOfType<BackgroundRenderer>().SetColors(world.colorDark1, world.colorDark2, false, 0.8f);

        // The intro has its own sounds and no loop, so that the title's loop starts after it
        if (_level.worldID == 0)
        {
            IntroAudio.instance.LoadAssets();
        }
        else
        {
            GameAudio.instance.LoadAssets(_level.worldID);
            MenuAudio.instance.FadeGameIn(_level.worldID);
        }

        // The game and its cameras
        _game = new GameObject("Game").transform;
        _game.parent = transform;
        Camera cameraGame = AddCamera("CameraGame", "GameCamera", GameDefs.kLayerGame);
        AddCamera("CameraGameGUIBack", "GameCameraGUI", GameDefs.kLayerGameGUI);
        AddCamera("CameraGameGUIFront", "GameCameraGUIFront", GameDefs.kLayerGameGUIFront);
        AddCamera("CameraGameParticles", "Untagged", GameDefs.kLayerGame);
        _game.gameObject.AddComponent<GameCameras>();

        _engine = _game.gameObject.AddComponent<GameEngine>();
        _display = _game.gameObject.AddComponent<GameDisplay>();
        _engine.EventSignalCreated += HandleSignalCreated;
        _engine.EventSignalRemoved += HandleSignalRemoved;
        _engine.EventLevelComplete += HandleLevelComplete;

        // The level's elements
        string xml = Resources.Load<TextAsset>("Data/Levels/" + _level.file).ToString();
        Level level = LevelSerialiser.Decode(xml, DataController.resourceLookup, cameraGame);
        foreach (AbstractElement element in level.elements)
        {
            element.transform.parent = _game;
        }
        _engine.sessionId = level.sessionId;

        StartCoroutine(RoutineShow());
    }

    protected override void OnHideStart()
    {
        RequestOverlayClose(OverlayGameGUI.OVERLAY);
        MenuAudio.instance.FadeOutLevelComplete();
        // A restart goes through "GameReload", so the game audio is kept loaded and playing. Any
        // other destination fades it out and unloads it, passing true for the intro world.
        if (_controller.targetLocation != "GameReload")
        {
            MenuAudio.instance.FadeGameOut();
            GameAudio.instance.UnloadAssets(_level.worldID == 0);
        }
        // Hiding has no animation, so it completes at once.
        OnHideComplete();
    }

    /*****************************************************************************************************/
    // public

    public void ResetLevel()
    {
        // A restart is reported only for an unfinished level, so replaying after completion is not
        // counted as a restart.
        if (!_engine.IsComplete)
        {
            AnalyticsController.TrackSession(_engine.sessionId, SessionState.Restarted, _engine.gameTime, _engine.actions, PlayerController.GetPlayCount(_level));
            AnalyticsController.TrackLevelEvent(_level, "Restart", _engine.gameTime);
        }
        RequestLocation("GameReload", _level);
    }

    public void FakeComplete()
    {
        // The handler never reads its signal argument, so null is passed.
        HandleLevelComplete(_engine, null);
    }

    public void TrackLocation()
    {
        AnalyticsController.TrackPage("Level " + _level.name);
    }

    /*****************************************************************************************************/
    // events

    private void HandleSignalCreated(GameEngine sender, Signal signal)
    {
        Record(RecordedActionType.CREATE, signal);
        MenuAudio.instance.GameInteraction();
    }

    private void HandleSignalRemoved(GameEngine sender, Signal signal)
    {
        Record(RecordedActionType.REMOVE, signal);
        MenuAudio.instance.GameInteraction();
    }

    private void HandleLevelComplete(GameEngine sender, Signal signal)
    {
        // A completion that arrives after the view has started hiding neither saves results nor
        // opens an overlay.
        if (IsHiding)
        {
            return;
        }

        // Objectives met for the first time
        List<ObjectiveVO> objectives = new List<ObjectiveVO>();
        foreach (ObjectiveVO objective in _level.objectives)
        {
            // An objective counts only if it was not already completed, the engine holds one with
            // the same id, and that check passes. For example, with objectives 1 and 2, where 1
            // was done earlier and 2 passes now, the result holds just 2.
            if (!PlayerController.IsObjectiveComplete(objective) && _engine.objectives.ContainsKey(objective.id) && _engine.objectives[objective.id].CheckComplete(_engine))
            {
                objectives.Add(objective);
            }
        }

        ResultsVO result = new ResultsVO(_level, true, objectives.ToArray());
        PlayerController.CompleteLevel(result);
        AnalyticsController.TrackSession(_engine.sessionId, SessionState.Completed, _engine.gameTime, _engine.actions, PlayerController.GetPlayCount(_level), result.completedObjectives);
        AnalyticsController.TrackLevelEvent(_level, "Complete", _engine.gameTime);

        foreach (AbstractElementDisplay display in FindObjectsOfType<AbstractElementDisplay>())
        {
            display.PlayComplete();
        }

        if (_level.worldID == 0)
        {
            // Hand the logo over to the title
            Transform logo = UtilsGeneric.InstantiateResource("Prefabs/View/Components/PrefabIntroLogo");
            // Tagged and kept across scene loads so the logo survives the switch to the title.
            logo.gameObject.tag = "Intro2";
            DontDestroyOnLoad(logo.gameObject);
            RequestLocation("Title", null);
        }
        else
        {
            MenuAudio.instance.PlayLevelComplete(true);
            RequestOverlayOpen("ResultsWeb", result, false);
        }
    }

    /*****************************************************************************************************/
    // coroutines

    private IEnumerator RoutineShow()
    {
        // Wait for the display to find its cameras
        yield return null;

        // The HUD listens to the engine once it shows: the level's placed signals get their icons too
        RequestOverlayOpen(OverlayGameGUI.OVERLAY, _level, false);
        // Relies on the controller listing the overlay in showingOverlays straight after the
        // request. If it is not there, gui is null and the loop throws.
        AbstractOverlayView gui = System.Array.Find(_controller.showingOverlays, o => o.viewName == OverlayGameGUI.OVERLAY);
        while (!gui.IsShowing)
        {
            yield return null;
        }
        _engine.Load(_level);

        // The level's tutorial (it points at the HUD's buttons)
        if (!string.IsNullOrEmpty(_level.tutorial))
        {
            UtilsGeneric.InstantiateResource("Prefabs/Game/Tutorials/Prefab" + _level.tutorial).parent = _game;
        }

        // The view reports itself shown only after the engine and the tutorial are in place.
        OnShowComplete();
    }

    /*****************************************************************************************************/
    // utils

    private Camera AddCamera(string name, string tag, int layer)
    {
        GameObject go = new GameObject(name);
        go.tag = tag;
        go.layer = layer;
        go.transform.parent = _game;
        // Each camera sits 10 units back on z and copies the main camera's orthographic size, so
        // every layer is drawn at the main camera's scale.
        go.transform.localPosition = new Vector3(0, 0, -10);
        Camera camera = go.AddComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = Camera.main.orthographicSize;
        go.AddComponent<tk2dCamera>();
        return camera;
    }

    private void Record(RecordedActionType type, Signal signal)
    {
        RecordedAction action = new RecordedAction(type, _engine.gameTime);
        action.AddSignal(signal);
        // This list is what TrackSession later reports for a restart or a completion.
        _engine.actions.Add(action);
    }
}
