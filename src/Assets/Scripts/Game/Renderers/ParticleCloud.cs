/*
 * Gives each triangle of the child mesh one random vertex color so a shader can tell the "atoms"
 * apart, then tweens a scale value that Update passes to the material every frame while slowly
 * spinning the object. Setup must run first, because Update does nothing until the renderer is
 * found.
 */
using UnityEngine;

using Holoville.HOTween;

// Script to update info needed mesh
public class ParticleCloud : MonoBehaviour {
  //----------------------------------------------------------------------------------------------
  // MEMBER VARIABLES
  
  public float scaleFactor { get; set; }
  
  private Renderer _renderer;
  private bool _active;
  
  // Setup
  public void Setup() {
    scaleFactor = 0;
    _active = false;
    
    _renderer = transform.GetComponentInChildren<MeshRenderer>();

    // Assign colors to each triangle so the shader can tell if it is the same "atom"
    var mesh = _renderer.GetComponent<MeshFilter>().mesh;
    int[] triangles = mesh.triangles;
    int triangleCount = triangles.Length;
    Color32[] colors = new Color32[mesh.vertices.Length];
        
    // Steps one triangle (three indices) at a time; a vertex shared by several triangles keeps the
    // color of the last one that writes it.
    for(int i = 0; i < triangleCount; i += 3) {
      var color = new Color32((byte)(Random.Range(0, 255)), 255, (byte)(Random.Range(0, 255)), 255);
      colors[triangles[i]] = color;
      colors[triangles[i+1]] = color;
      colors[triangles[i+2]] = color;
    }
    mesh.colors32 = colors;
    _renderer.GetComponent<MeshFilter>().mesh = mesh;
  }
  
  // Toggle active
  public void ToggleActive(bool active) {
    // Returning early keeps a running tween from restarting when the state is unchanged.
    if(_active == active) {
      return;
    }
    // Stops any tween still running on this object so the new one doesn't fight it.
    HOTween.Kill(this);
    
    if(active) {
      HOTween.To(this, 0.8f, new TweenParms().Prop("scaleFactor", 1f).Ease(EaseType.EaseOutCubic));
      _active = true;
    }else{
      HOTween.To(this, 0.2f, new TweenParms().Prop("scaleFactor", 0).Ease(EaseType.EaseInCubic));
      _active = false;
    }
  }
  
  // Update
  protected void Update() {
    if(_renderer == null) {
      return;
    }
    _renderer.material.SetFloat("_ScaleFactor", scaleFactor);
    transform.Rotate(Vector3.up, 5.0f * Time.deltaTime);
  }
}
