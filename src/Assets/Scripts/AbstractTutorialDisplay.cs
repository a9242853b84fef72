/*
 * Base for tutorial components: Start finds the engine and display, subscribes to the engine's
 * setup event and runs OnCreate at once if already set up, otherwise when the event fires.
 */
using UnityEngine;

public abstract class AbstractTutorialDisplay : MonoBehaviour {

    protected GameEngine _engine {get; private set;}
    protected GameDisplay _display {get; private set;}

    protected void Start()
    {
        _engine = FindObjectOfType<GameEngine>();
        _display = FindObjectOfType<GameDisplay>();

        _engine.EventSetup += HandleEventSetup;

        // Covers setup that finished before this subscription existed.
        if (_engine.IsSetup)
        {
            this.OnCreate();
        }
    }

    protected virtual void OnDestroy(){
        // Undoes the Start subscription so the engine keeps no handler for a destroyed object.
        _engine.EventSetup -= HandleEventSetup;
    }

    void HandleEventSetup (GameEngine sender, Signal signal)
    {
        this.OnCreate();
    }

    protected void MoveToGUI(MonoBehaviour t, bool toView = false){
        if (Camera.main == null && toView){
            //its probably getting destroyed
            toView = false;
        }
        Camera targetCamera = toView ? Camera.main : _display.cameraGameGUIFront;
        // Keeps the on-screen spot by reprojecting the GUI camera's screen point through the
        // target camera.
        Vector3 pos = _display.cameraGameGUI.WorldToScreenPoint(t.transform.position);
        t.transform.position = UtilsGeneric.SnapToPixel(targetCamera.ScreenToWorldPoint(pos));
        int layer = toView ? GameDefs.kLayerView : GameDefs.kLayerGameGUIFront;
        UtilsGeneric.SetLayer(t.transform, layer);
    }

    protected abstract void OnCreate();

}
