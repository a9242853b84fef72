/*
 * Shared game constants: colors, hit and halo radii, line physics values and render layer numbers.
 * Awake copies the inspector's line values into the static fields, so values set on the scene
 * object override the defaults. Setup looks up the five layer numbers by name and is static, so
 * they can be resolved without an instance; until it runs they stay 0.
 */
using UnityEngine;


public class GameDefs : MonoBehaviour {

	public static Color kColorComplete = new Color(0.4627451f,0.8392157f,1,1);
	public static Color kColorSignalEmpty = new Color(0.8f,0.8f,0.8f,1);
	public static float kAlphaSignalEmpty = 0.25f;

	public const float kPersToOrtho			= 0.36f;

	public const float kTransOutTime		= 0.25f;

	public const float kDropRadius			= 1f;
	public const float kDragRadius			= 1f;
	public const float kSignalHitWidth		= 1f;
	public const float kCellRadius			= 0.35f;


	public const float kHaloRadiusW			= 1.1f;
	public const float kHaloRadiusSquareW	= 1.35f;
	public const float kHaloRadiusRing		= 2.2f;
	public const float kHaloRadiusInfo		= 1.4f;
	public const float kHaloPixelForScale	= 50;

	public static float kLineGravityScale	= 0.8f;
	public static float kLineSnapVelocity	= 55;

	public static int kLayerGame = 0;
	public static int kLayerGameGUI = 0;
	public static int kLayerGameGUIFront = 0;
	public static int kLayerView = 0;
	public static int kLayerOverlay = 0;

	static GameDefs _instance = null;

	public float lineGravityScale	= 0.8f;
	public float lineSnapVelocity	= 55;

	public Color levelSelect1;
	public Color levelSelect2;
	
	public Transform[] resourceCache;

	/// <summary>
	/// Fibre gives cyan, Wave orange and any other group white; alpha from 0 to 1 is scaled to 0 to
	/// 255 for RGB255.
	/// </summary>
	public static Color GetColorForGroup(ElementGroup group, float alpha = 1) {
		switch ( group ) {
		case ElementGroup.Fibre:
			return UtilsColor.RGB255(0,255,255,255*alpha);
		case ElementGroup.Wave:
			return UtilsColor.RGB255(255,150,0,255*alpha);
		default:
			return new Color(1,1,1,alpha);
		}
	}

	public static Color GetDarkColorForGroup(ElementGroup group, float alpha = 1) {
		switch ( group ) {
		case ElementGroup.Fibre:
			return UtilsColor.RGB255(0,255,255,255*alpha);
		case ElementGroup.Wave:
			return UtilsColor.RGB255(255,120,0,255*alpha);
		default:
			return UtilsColor.RGB255(120,120,120,255*alpha);
		}
	}

	/// <summary>
	/// Stays null until a GameDefs component runs Awake.
	/// </summary>
	public static GameDefs instance {
		get { return _instance; }
	}

	protected void Awake ()
	{
		_instance = this;
		kLineGravityScale = this.lineGravityScale;
		kLineSnapVelocity = this.lineSnapVelocity;
		Setup();
	}

	public static void Setup() {
		// LayerMask.NameToLayer returns -1 for a layer name missing from the project settings.
		kLayerGame 					= LayerMask.NameToLayer("Game");
		kLayerGameGUI 				= LayerMask.NameToLayer("GameGUI");
		kLayerGameGUIFront 			= LayerMask.NameToLayer("GameGUIFront");
		kLayerView 					= LayerMask.NameToLayer("View");
		kLayerOverlay 				= LayerMask.NameToLayer("Overlay");
	}
}
