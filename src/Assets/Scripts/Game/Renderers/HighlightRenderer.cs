/*
 * Plays one pulse effect at a time, cycling through a list of active highlights with a gap of
 * about a second between pulses. ToggleActive adds or removes a highlight without creating
 * duplicates. Step, called repeatedly, takes the highlight at _triggerIndex, tints the particle
 * prefab with its colour, moves the prefab to the highlight's GUI position, and plays it with a
 * sound. The particle prefab is only created outside the editor or in play mode, and both Resize
 * and Step depend on it existing.
 */
using UnityEngine;
using System.Collections.Generic;

// Rendering for highlights, when counters are activate, etc.
public class HighlightRenderer : AbstractRenderer {
  //----------------------------------------------------------------------------------------------
  // MEMBER VARIABLES
  
  private const float kTriggerGap = 1.0f; // Seconds between pulses
  
  public bool enabled;
  private bool _ready = false;
  
  private List<Highlight> _active;
  
  private GameDisplay _display;
  
  private int _triggerIndex;
  private float _triggerTime;
  
  private ParticleSystem _particles;
  private ParticleSystem _particlesFluff;
  
  // Constructor
  public HighlightRenderer(GameDisplay display) {
    enabled = true;
  
    _active = new List<Highlight>();
    _display = display;
    
    _triggerIndex = 0;
    _triggerTime = 0;
    
    // In edit mode without play, no particles are created, so Resize and Step must not be reached
    // in that state.
    if(!Application.isEditor || Application.isPlaying) {
      _particles = UtilsGeneric.InstantiateResource("Prefabs/Game/Display/PrefabFXActivePulse").particleSystem;
      _particlesFluff = _particles.transform.GetChild(0).particleSystem;
      _particles.Stop(true);
      
      Resize();
    }
  }
  
  // Destroy
  public void Destroy() {
  }
  
  // Resize
  public void Resize() {
    float scale = _display.GetGUILength(GameDefs.kHaloRadiusW, false) / GameDefs.kHaloPixelForScale;
    _particles.transform.localScale = Vector3.one * scale;
  }
  
  // Toggle a highlight
  public void ToggleActive(Highlight highlight, bool active) {
    if(active && !_active.Contains(highlight)) {
      _active.Add(highlight);
    }else if(!active && _active.Contains(highlight)) {
      _active.Remove(highlight);
    }
  }
  
  // Step
  public void Step() {
    // Each elapsed gap advances the index, even when the renderer is disabled or the index is past
    // the end of the list.
    if(Time.time - _triggerTime > kTriggerGap) {
      int c = _active.Count;
      
      if(enabled && _triggerIndex < c) {
        Highlight highlight = _active[_triggerIndex];
        GameAudio.instance.PlayPulse();
        
        _particles.startColor = UtilsColor.SetBrightness(highlight.color, 0.6f);
        _particlesFluff.startColor = UtilsColor.SetBrightness(highlight.color, 0.3f);
        _particles.gameObject.SetActive(false);
        _particles.transform.position = _display.GetGUIPosition(highlight.transform.position);
        _particles.gameObject.SetActive(true);
        _particles.Play(true);
      }
      
      _triggerIndex++;
      _triggerTime = Time.time;

      // The index runs up to c + 1 before resetting. With three highlights, indices 0 to 2 pulse
      // and indices 3 and 4 are silent ticks. Removing highlights mid-cycle shrinks c, which can
      // end the cycle early.
      if(_triggerIndex >= c + 2) { // 1 pause
        _triggerIndex = 0;
      }
    }
  }
}
