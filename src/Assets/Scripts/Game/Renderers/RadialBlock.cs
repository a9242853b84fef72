/*
 * Fades a round sprite in while the target has an outgoing signal to a radial transmitter that
 * counts as in range, and fades it out otherwise. The check runs again each time the engine
 * reports a signal created or removed. Setup subscribes to those events and starts the sprite
 * transparent and hidden, and OnDestroy unsubscribes. _active stores the last direction chosen, so
 * each change starts only one fade.
 */
using UnityEngine;
using System.Collections.Generic;

using Holoville.HOTween;

// Renders a round block for radial transmitters
[ExecuteInEditMode]
public class RadialBlock : MonoBehaviour {
  //----------------------------------------------------------------------------------------------
  // MEMBER VARIABLES
  
  private GameEngine _engine;
  private ITransmitter _target;
  private tk2dSprite _sprite;
  private bool _active;
  
  // Setup
  public void Setup(GameEngine engine, ITransmitter target) {
    _active = false;
    _sprite = GetComponent<tk2dSprite>();
    _engine = engine;
    
    _target = target;
    
    _engine.EventSignalRemoved += HandleEventSignalRemoved;
    _engine.EventSignalCreated += HandleEventSignalCreated;
    _sprite.color = UtilsColor.SetAlpha(_sprite.color, 0);
    renderer.enabled = false;
  }
  
  // Destroy
  protected void OnDestroy() {
    // _engine stays null if Setup never ran, so there is nothing to unsubscribe.
    if(_engine != null) {
      _engine.EventSignalRemoved -= HandleEventSignalRemoved;
      _engine.EventSignalCreated -= HandleEventSignalCreated;
    }
  }
  
  // Update state
  private void UpdateState() {
    bool hasActiveSignal = false;
    List<Signal> signals = _target.GetOutgoing();
    // The loop stops at the first signal that qualifies.
    for(int i = 0, c = signals.Count; i < c && !hasActiveSignal; i++) {
      Signal signal = signals[i];
      if(signal.to is RadialTransmitter) {
        // A signal counts unless the target is a receiver that the radial transmitter reports as
        // out of range. A target that isn't an IReceiver always counts, since the check becomes
        // !(false && ...), which is true.
        if(!(_target is IReceiver && !(signal.to as RadialTransmitter).IsInRange(_target as IReceiver))) {
          hasActiveSignal = true;
        }
      }
    }
    
    if(!_active && hasActiveSignal) {
      _active = true;
      renderer.enabled = true;
      // Kills an unfinished fade-out, so its OnComplete can't hide the renderer after this
      // fade-in.
      HOTween.Kill(_sprite);
      HOTween.To(_sprite, 0.3f, new TweenParms().Prop("color", UtilsColor.SetAlpha(_sprite.color, 1)).Ease(EaseType.EaseOutCubic));
    }else if(_active && !hasActiveSignal) {
      _active = false;
      
      HOTween.Kill(_sprite);
      HOTween.To(_sprite, 0.3f, new TweenParms().Prop("color", UtilsColor.SetAlpha(_sprite.color, 0)).Ease(EaseType.EaseInCubic).
        OnComplete(HandleHideComplete));
    }
  }
  
  // Hide complete, disable
  private void HandleHideComplete() {
    // The renderer is turned off only once the fade-out has finished, so the fade stays visible.
    renderer.enabled = false;
  }
  
  //----------------------------------------------------------------------------------------------
  // HANDLE FUNCTIONS
  private void HandleEventSignalRemoved(GameEngine sender, Signal signal) {
    UpdateState();
  }
  
  // Event signal created
  private void HandleEventSignalCreated(GameEngine sender, Signal signal) {
    UpdateState();
  }
}
