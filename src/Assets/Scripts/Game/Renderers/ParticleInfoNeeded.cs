/*
 * Shows a particle effect in a colour dimmed to 0.6 brightness. When made visible it fades in over
 * 0.3 seconds; when hidden it stops emitting and runs at double playback speed. Setup scales the
 * transform by the halo size and stores the dimmed colour. The color setter keeps the stored
 * alpha.
 */
using UnityEngine;

using Holoville.HOTween;

// Update the color of info needed particle system
public class ParticleInfoNeeded : MonoBehaviour {
  //----------------------------------------------------------------------------------------------
  // MEMBER VARIABLES
  
  private bool _visible;
  private Color _color;
  
  // Setup particle
  public void Setup(GameDisplay display, Color color) {
    float scale = display.GetGUILength(GameDefs.kHaloRadiusW, false)/ GameDefs.kHaloPixelForScale;
    // The scale is multiplied into the current scale, so calling Setup more than once compounds
    // it.
    transform.localScale *= scale;
    
    _color = UtilsColor.SetBrightness(color, 0.6f);
  }
  
  // Color setter
  public Color color {
    get {
      return _color;
    }
    set {
      Color newColor = UtilsColor.SetAlpha(value, _color.a);
      _color = UtilsColor.SetBrightness(newColor, 0.6f);
      particleSystem.startColor = _color;
    }
  }
  
  // Toggle visibility
  public void ToggleVisible(bool visible) {
    if(_visible == visible) {
      return;
    }
    _visible = visible;
    
    if(_visible) {
      // The effect starts at alpha 0 and HOTween raises startColor to full alpha. Any earlier
      // tween on the system is killed first, so it cannot fight this fade.
      particleSystem.startColor = UtilsColor.SetAlpha(_color, 0);
      particleSystem.playbackSpeed = 1;
      particleSystem.Play();
      HOTween.Kill(particleSystem);
      HOTween.To(particleSystem, 0.3f, new TweenParms().
        Prop("startColor", UtilsColor.SetAlpha(_color, 1)).Ease(EaseType.EaseOutCubic));
    }else{
      particleSystem.Stop();
      // Speed 2 makes particles that are already emitted finish faster after Stop. The show path
      // resets the speed to 1.
      particleSystem.playbackSpeed = 2;
    }
  }
}
