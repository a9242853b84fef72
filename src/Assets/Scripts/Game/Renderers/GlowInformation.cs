/*
 * Fades a glow sprite in and out using two alpha values that are multiplied together, one for
 * "active" and one for "activated". ToggleActive and ToggleActivated each start a 0.3-second
 * HOTween on the alphaActive or alphaActivated property. Both property setters write the product
 * into the sprite's alpha, so if either value is 0 the glow is hidden. A ToggleActive call that
 * arrives before Start has found the animator, or while the animator has no clip, is stored in
 * _startActive and replayed at the end of Start. Setup must run before UpdatePosition, which reads
 * both the display and the recorded start scale.
 */
using UnityEngine;

using Holoville.HOTween;

// Component to toggle glow effect with alpha active
[ExecuteInEditMode]
public class GlowInformation : MonoBehaviour {
  //----------------------------------------------------------------------------------------------
  // MEMBER VARIABLES
  
  private Vector3 _startScale;
  
  private tk2dSprite _sprite;
  private tk2dSpriteAnimator _animator;
  
  private bool _active;
  private bool _activated;
  private bool _startActive;
  private Tweener _activeTween;
  private Tweener _activatedTween;
  
  private float _alphaActive;
  private float _alphaActivated;
  private GameDisplay _display;
  
  // Reset position
  public void Setup(GameDisplay display, bool scale = true) {
    // The scale is recorded once here, so UpdatePosition multiplies from this value rather than
    // from whatever scale the transform has later.
    _startScale = transform.localScale;
    
    _display = display;
    UpdatePosition();
  }
  
  // Toggle active
  public void ToggleActive(bool active) {
    if(_active == active && _animator != null) {
      return;
    }
    
    // Without an animator or clip, the random frame pick below cannot run, so the request is only
    // remembered and _active stays unchanged. Start replays it only if the stored value is true.
    if(_animator == null || _animator.CurrentClip == null) {
      _startActive = active;
      return;
    }
    
    if(_activeTween != null) {
      HOTween.Kill(_activeTween);
    }
    
    if(active) {
      _activeTween = HOTween.To(this, 0.3f, new TweenParms().Prop("alphaActive", 1f).Ease(EaseType.EaseOutCubic));
      
      // The renderer is switched on before the fade-in. Only the fade-out's completion handler
      // switches it off again.
      renderer.enabled = true;
      
      _active = true;
      _animator.Stop();
      // Starting on a random frame keeps glows that turn on together from animating in lockstep.
      _animator.SetFrame(Random.Range(0, _animator.CurrentClip.frames.Length));
      _animator.Play();
    }else{
      // Because the previous tween was killed above, a fade-out interrupted by ToggleActive(true)
      // never reaches HandleTweenComplete, so the renderer stays enabled.
      _activeTween = HOTween.To(this, 0.3f, new TweenParms().Prop("alphaActive", 0f).Ease(EaseType.EaseInCubic).
        OnComplete(HandleTweenComplete));
      
      _active = false;
    }
  }
  
  // Toggle activated
  public void ToggleActivated(bool activated) {
    if(_activated == activated) {
      return;
    }
    _activated = activated;
    
    if(_activatedTween != null) {
      HOTween.Kill(_activatedTween);
    }
    
    if(_activated) {
      _activatedTween = HOTween.To(this, 0.3f, new TweenParms().Prop("alphaActivated", 1f).Ease(EaseType.EaseOutCubic));
    }else{
      _activatedTween = HOTween.To(this, 0.3f, new TweenParms().Prop("alphaActivated", 0f).Ease(EaseType.EaseInCubic));
    }
  }
  
  //----------------------------------------------------------------------------------------------
  // GETTERS AND SETTERS
  
  // Alpha set active
  public float alphaActive {
    get {
      return _alphaActive;
    }
    set {
      _alphaActive = value;
      // For example, alphaActive 0.5 with alphaActivated 1 gives a sprite alpha of 0.5, while
      // alphaActivated 0 hides the sprite whatever alphaActive is.
      _sprite.color = UtilsColor.SetAlpha(_sprite.color, _alphaActive * _alphaActivated);
    }
  }
  
  // Alpha set activated
  public float alphaActivated {
    get {
      return _alphaActivated;
    }
    set {
      _alphaActivated = value;
      _sprite.color = UtilsColor.SetAlpha(_sprite.color, _alphaActive * _alphaActivated);
    }
  }
  
  //----------------------------------------------------------------------------------------------
  // METHODS
  
  // Start
  protected void Start() {
    // The glow starts activated (1) but not active (0), so the product is 0 and it stays hidden
    // until ToggleActive(true).
    _activated = true;
    _alphaActivated = 1;
    _active = false;
    _alphaActive = 0;
    
    _animator = GetComponent<tk2dSpriteAnimator>();
    _sprite = GetComponent<tk2dSprite>();
    
    _sprite.color = UtilsColor.SetAlpha(_sprite.color, 0);
    renderer.enabled = false;
    
    if(_startActive) {
      ToggleActive(true);
    }
  }
  
  // Update position
  public void UpdatePosition() {
    // The halo radius in GUI units is divided by 42. For example, a radius of 84 doubles the start
    // scale.
    float scale = _display.GetGUILength(GameDefs.kHaloRadiusW, true) / 42.0f;
    transform.localScale = _startScale * scale;
  }
  
  //----------------------------------------------------------------------------------------------
  // HANDLE FUNCTIONS
  
  private void HandleTweenComplete() {
    renderer.enabled = false;
  }
}
