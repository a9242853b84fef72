using UnityEngine;

using Holoville.HOTween;

// Particles to indicate perimeter of radial transmitter
public class ParticlesBroadcastEdge : MonoBehaviour {
  //----------------------------------------------------------------------------------------------
  // MEMBER VARIABLES

  // Setup
  public void Setup(float radius, float targetRadius) {
    float scale = targetRadius / 38.0f; // Matches up so animation aligns with ring
    float maxScale = (radius - targetRadius) / targetRadius * scale;
    
    transform.localScale = Vector3.zero;
    HOTween.To(transform, 0.5f, new TweenParms().Prop("localScale", Vector3.one * maxScale).Ease(EaseType.EaseOutCubic).
      OnComplete(HandleComplete));
  }
  
  // Complete
  private void HandleComplete() {
    particleSystem.Stop();
    
    Destroy(gameObject, 2.0f);
  }
}
