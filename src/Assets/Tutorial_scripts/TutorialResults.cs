/*
 * Tutorial overlay for the results screen. The tutorial and overlay cameras take their tk2d config
 * from the main camera. The tooltip is pinned at a fixed position on the Tutorial layer, and the
 * display is locked again after the tooltip closes.
 */
using UnityEngine;

public class TutorialResults : TutorialWithOverlay
{
    public static bool HasSeen = false;
    
    protected override void OnCreate()
    {
        base.OnCreate();

        tk2dCamera tutCam = _cameraTutorial.GetComponent<tk2dCamera>();
        tk2dCamera overlayCam = _overlay.overlayCamera.GetComponent<tk2dCamera>();

        tutCam.InheritConfig = Camera.main.GetComponent<tk2dCamera>();
        overlayCam.InheritConfig = Camera.main.GetComponent<tk2dCamera>();

        _tooltip.transform.position =
            new Vector3(106, 65, 0);
        _tooltip.transform.SetLayer(LayerMask.NameToLayer("Tutorial"));
    }

    protected override void AlignComponents()
    {
        base.AlignComponents();
        // Runs after base.AlignComponents so that the fixed position and layer override whatever
        // the base alignment set.
        _tooltip.transform.position =
            new Vector3(106, 65, 0);
        _tooltip.transform.SetLayer(LayerMask.NameToLayer("Tutorial"));
    }

    protected override void HandleEventClose()
    {
        base.HandleEventClose();
        _display.IsLocked = true;
    }
}
