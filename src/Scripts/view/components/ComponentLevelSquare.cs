/*
 * Stores a sprite name in Setup and applies it to the tk2dSprite in Start, so Setup must come
 * first.
 */
using UnityEngine;

using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;

public class ComponentLevelSquare : MonoBehaviour {


	private string _spriteName;


	protected void Start () {
		GetComponent<tk2dSprite>().SetSprite(_spriteName);
	}


	public void Setup(string spriteName) {
		_spriteName = spriteName;
	}


}
