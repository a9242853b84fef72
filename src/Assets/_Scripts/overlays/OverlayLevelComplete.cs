/*
 * Registers the LevelComplete overlay name with OverlayComplete, adding no behaviour.
 */
using UnityEngine;

public class OverlayLevelComplete : OverlayComplete {

	public const string OVERLAY = "LevelComplete";

	public OverlayLevelComplete () : base(OVERLAY) {

	}
}
