/*
 * Draws a particle trail and a sprite that follow a signal being dragged from a transmitter. When
 * the drag lands on a target, the emitter tweens to it and switches to the cube particle system if
 * the receiver is a Receiver. ToggleActive gates MoveTo. MoveTo, called on each drag update, uses
 * _wasActive to detect the first move of a drag (reset and recolour to the transmitter's group)
 * and _hasTarget to detect changes between free movement and a target, so tweens start only on
 * those transitions. Awake finds four child particle systems and a sprite by name, and Setup must
 * run before MoveTo because MoveTo reads _scale.
 */
using UnityEngine;

using Holoville.HOTween;

// Display for dragging signals
public class ParticleSignalDrag : MonoBehaviour {
  //----------------------------------------------------------------------------------------------
  // MEMBER VARIABLES
  
  private const float kScale = 5.5f;
  
  private ParticleSystem _particles;
  private ParticleSystem _particlesGlow;
  
  private ParticleSystem _particlesCube;
  private ParticleSystem _particlesCubeGlow;
  
  private tk2dSprite _sprite;
  
  private bool _active;
  private bool _wasActive;
  
  private bool _hasTarget;
 
  private float _scale;
  private Transform _particleTransform;
  private Transform _particleTransformCube;
 
  // Setup
  protected void Awake() {

    _particleTransform = transform.FindChild("Particles");
    _particleTransformCube = transform.FindChild("ParticlesCube");
    
    _particles = _particleTransform.particleSystem;
    _particlesGlow = _particleTransform.FindChild("GlowParticles").particleSystem;
    _particlesCube = _particleTransformCube.particleSystem;
    _particlesCubeGlow = _particleTransformCube.FindChild("GlowParticlesCube").particleSystem;
    
    _sprite = transform.FindChild("Sprite").GetComponent<tk2dSprite>();
    
    _hasTarget = false;
  
    _sprite.transform.localScale = Vector3.zero;
    _sprite.gameObject.SetActive(false);
    
    _particles.Stop();
    _particlesCube.Stop();
  }
  
  // Setup
  public void Setup(GameDisplay display) {

    // If Awake has not run yet, the child lookups are done here so the sprite and particle fields
    // are usable.
    if(_sprite == null) {
      Awake();
    }
    
    _scale = display.GetGUILength(GameDefs.kHaloRadiusW, false)/ GameDefs.kHaloPixelForScale;
  }
  
  // Toggle active
  public void ToggleActive(bool active) {
    if(_active == active) {
      return;
    }
    _wasActive = _active;
    _active = active;
    
    if(_active) {
      if(!_wasActive) {
        // Stop trying to shrink!
        HOTween.Kill(transform);
        HOTween.Kill(_sprite.transform);
        HOTween.Kill(_particleTransform);
        HOTween.Kill(_particleTransformCube);
        // Clearing _hasTarget makes the next untargeted MoveTo replay the sprite's grow-in.
        _hasTarget = false;
      }
      
      // Forcing this to false makes the next MoveTo with a transmitter reset and recolour the
      // trail.
      _wasActive = false;
      _particlesCube.Stop();
    }else{
      _particles.Stop();
      _particlesCube.Stop();
      // When deactivated while on a target, the sprite is hidden immediately instead of shrinking.
      if(_hasTarget) {
        HandleShrinkComplete();
      }
    }
  }
  
  // Hide emitter
  public void Hide(float time) {
    // The sprite waits `time` seconds, shrinks to zero over 0.15 seconds, and is then deactivated.
    HOTween.Kill(_sprite.transform);
    HOTween.To(_sprite.transform, 0.15f, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseInCubic).
      OnComplete(HandleShrinkComplete).Delay(time));
  }
  
  private void ToggleCube(bool cube) {
    if(cube) {
      _particlesCube.Play();
      _particles.Stop();
    }else{
      _particlesCube.Stop();
      _particles.Play();
    }
  }
  
  // Move to position
  public void MoveTo(Vector3 point, Transform target = null, ITransmitter transmitter = null, IReceiver receiver = null, bool forceActive = false) {
    // forceActive lets a move run while inactive. Otherwise _wasActive is cleared so the next
    // active move starts as a new drag.
    if(!_active && !forceActive) {
      _wasActive = false;
      return;
    }
    
    bool targeted = target != null;
    
    if(!_wasActive && transmitter != null) {
      // Reset the particle system
      gameObject.SetActive(false); // messes with clip space matrix
   
      // The particle scale is kScale times _scale. For example, _scale 0.5 gives 2.75.
      _particleTransform.localScale = Vector3.one * (kScale * _scale);
      transform.position = point;
      
      gameObject.SetActive(true);
      
      // Each system keeps its own alpha and takes only the RGB of the transmitter group's colour.
      _sprite.color = UtilsColor.SetAlpha(GameDefs.GetColorForGroup(transmitter.transmitterGroup), _sprite.color.a);
      
      _particles.startColor = UtilsColor.SetAlpha(GameDefs.GetColorForGroup(transmitter.transmitterGroup), _particles.startColor.a);
      _particlesGlow.startColor = UtilsColor.SetAlpha(GameDefs.GetColorForGroup(transmitter.transmitterGroup), _particlesGlow.startColor.a);

      
      _particlesCube.startColor = UtilsColor.SetAlpha(GameDefs.GetColorForGroup(transmitter.transmitterGroup), _particlesCube.startColor.a);
      _particlesCubeGlow.startColor = UtilsColor.SetAlpha(GameDefs.GetColorForGroup(transmitter.transmitterGroup), _particlesCubeGlow.startColor.a);
      
      _particles.Clear(true);
      _particles.Play();
    }
    
    if(targeted) {
      if(!_hasTarget) {
        // The cube system is used only when the receiver is a Receiver instance; any other
        // receiver, or none, uses the normal particles.
        ToggleCube(receiver != null && receiver is Receiver);
        HOTween.Kill(_particleTransform);
        HOTween.To(_particleTransform, 0.3f, new TweenParms().Prop("localScale", Vector3.one * (kScale * _scale)).Ease(EaseType.EaseOutCubic));
        
        
        HOTween.Kill(_particleTransformCube);
        HOTween.To(_particleTransformCube, 0.3f, new TweenParms().Prop("localScale", Vector3.one * (kScale * _scale)).Ease(EaseType.EaseOutCubic));
        
        HOTween.Kill(transform);
        // The move to the target is tweened only on the transition into the targeted state. Later
        // targeted calls do not update the position.
        HOTween.To(transform, 0.3f, new TweenParms().Prop("position", point).Ease(EaseType.EaseOutCubic));
        
        _sprite.gameObject.SetActive(false);
      }
    }else{
      // Runs when leaving a target or on the first move of a drag. The particles shrink back to
      // scale 1 and the sprite grows from zero over 0.2 seconds.
      if(_hasTarget || !_wasActive) {
        
        ToggleCube(false);
        
        HOTween.Kill(_particleTransform);
        HOTween.To(_particleTransform, 0.3f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutCubic));
        
        HOTween.Kill(_particleTransformCube);
        HOTween.To(_particleTransformCube, 0.3f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutCubic));
        
        _sprite.gameObject.SetActive(true);
        _sprite.transform.localScale = Vector3.zero;
        HOTween.Kill(_sprite.transform);
        HOTween.To(_sprite.transform, 0.2f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutCubic));
      }
      
      // While untargeted, the position jumps to the point on every call.
      transform.position = point;
    }
    // Both flags are updated last, so the next call compares against the state left by this one.
    _hasTarget = targeted;
    _wasActive = true;
  }
  
  // Shrink complete
  private void HandleShrinkComplete() {
    _sprite.gameObject.SetActive(false);
  }
}
