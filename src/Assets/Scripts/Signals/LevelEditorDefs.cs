/*
 * Static settings for the level editor: a version label, data paths under Resources and the editor
 * scene's file name.
 */
using UnityEngine;

public static class LevelEditorDefs {

	public static string kVersion 				= "1.1";
	public static string kLevelLocation			= "/Resources/Data/Levels";
	public static string kElementPrefabs		= "/Resources/Data/elementPrefabs.xml";
	public static string kSessionIDStore		= "/Resources/Data/sessionIDStore.txt";
	public static string kLevelEditorScene		= "SceneLevelEditor.unity";
}
