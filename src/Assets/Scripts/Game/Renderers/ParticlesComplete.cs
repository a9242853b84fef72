/*
 * Plays the level-completion burst, tinted with a given colour while each system keeps its own
 * alpha, at a scale taken from the halo size. ToggleActive plays only on a change to active.
 * ForceActive marks the effect active without playing, so a later ToggleActive(true) does nothing.
 * Setup must come before Play, because Play reads the display.
 */
using UnityEngine;

using Holoville.HOTween;

// Particle controller for level completion
public class ParticlesComplete : MonoBehaviour {
  //----------------------------------------------------------------------------------------------
  // MEMBER VARIABLES

  private bool _active;
  private ParticleSystem _fluff;
  private GameDisplay _display;
  
  // Awake
  protected void Awake() {
    _fluff = transform.FindChild("Fluff").particleSystem;
  }
  
  // Setup
  public void Setup(GameDisplay display) {
    _display = display;
  }
  
  // Play
  public void Play(Color color) {
    float scale = _display.GetGUILength(GameDefs.kHaloRadiusW, false) / GameDefs.kHaloPixelForScale;
    transform.localScale = Vector3.one * scale;
    
    particleSystem.startColor = UtilsColor.SetAlpha(color, particleSystem.startColor.a);
    _fluff.startColor = UtilsColor.SetAlpha(color, _fluff.startColor.a);

    // Only the first Play advances the system by 0.01 seconds (with children, without restart)
    // before playing.
    if(_firstPlay) {
      particleSystem.Simulate(0.01f, true, false);
    }
    particleSystem.Play(true);
    
    _firstPlay = false;
  }
  
  // Toggle active
  private bool _firstPlay = true;
  public void ToggleActive(bool active, Color color) {
    if(_active == active) {
      return;
    }
    
    // If ToggleActive runs before Awake, the Fluff child is looked up here.
    if(_fluff == null) {
      Awake();
    }

    // Switching to inactive only records the flag. It does not stop the particles.
    _active = active;
    
    if(_active) {
      Play(color);
    }
  }
  
  // Force active
  public void ForceActive() {
    _active = true;
  }
}
