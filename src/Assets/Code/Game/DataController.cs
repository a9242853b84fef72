/*
 * Loads the game's static data from XML text assets under Resources/Data and serves it through
 * static lookups: element-type resources, worlds, levels with objectives and next/previous links,
 * and signal frames and types. SetupController builds everything in one pass and first picks the
 * level layout file from saved progress. Awake calls it, and the signal and world-by-id getters
 * call it lazily when their tables are still null. The other getters read the static lists
 * directly, so setup must have run before they are called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class DataController : MonoBehaviour
{
	private static List<WorldVO> _worlds;
	private static List<LevelVO> _levels;
	private static List<ObjectiveVO> _objectives;
	
	private static Dictionary<int, LevelVO> _levelLookup;
	private static Dictionary<int, WorldVO> _worldLookup;

	private static Dictionary<string, SignalTypeVO> _signalTypes;
	private static Dictionary<int, SignalFrameVO> _signalFrames;

	public static Hashtable resourceLookup { get; private set; }
	
	protected void Awake ()
	{
		SetupController();
	}

	/// <summary>
	/// Rebuilds all world and level tables from one layout file. Each non-comment child of the root
	/// is a world, and each non-comment child of a world is a level. A repeated world or level id
	/// makes Dictionary.Add throw.
	/// </summary>
	private static void LoadLevelData (string file)
	{
		_levels = new List<LevelVO>();
		_worlds = new List<WorldVO>();
		_objectives = new List<ObjectiveVO>();
		
		_levelLookup = new Dictionary<int, LevelVO>();
		_worldLookup = new Dictionary<int, WorldVO>();

		// Load data from the level structure XML
		int i = 0;
		XmlNode allWorlds = LoadXMLResource("Data/" + file);

		foreach (XmlNode worldNode in allWorlds.ChildNodes) {
			if (worldNode is XmlComment) {
				continue;
			}

			WorldVO world = new WorldVO(worldNode);
			_worlds.Add(world);
			_worldLookup.Add(world.id, world);

			i = 0;

			// Sized to every child node, comments included, then trimmed to i; e.g. three levels
			// and one comment give length 4, resized to 3.
			int[] wLevels = new int[worldNode.ChildNodes.Count];
			foreach (XmlNode level in worldNode.ChildNodes) {
				if (level is XmlComment) {
					continue;
				}

				LevelVO levelVO = new LevelVO(level, world.id);
				levelVO.worldIndex = i;
				_levels.Add(levelVO);
				_levelLookup.Add(levelVO.id, levelVO);

				_objectives.AddRange(levelVO.objectives);
				
				wLevels[i] = levelVO.id;
				i++;
			}

			Array.Resize(ref wLevels, i);
			world.levels = wLevels;
		}

		// Setup next/prev levels after the data is loaded in
		int num = _levels.Count;
		// Linking waits until every level is loaded, because a next id can point to a level
		// defined later or in another world; ids with no matching level are skipped.
		for ( i = 0; i < num; i++ ) {
			LevelVO levelVO = _levels[i];
			
			// Add next levels
			for (int j = 0, length = levelVO.next.Length; j < length; j++) {
				LevelVO next = GetLevelForID(levelVO.next[j]);
				if (next == null) {
					continue;
				}

				levelVO.AddNextLevel(next);
				next.AddPrevLevel(levelVO);
			}
		}
	}
	
	public static void SetupController ()
	{
		// Get the resource name that corresponds to an element type
		resourceLookup = new Hashtable();
		XmlNode doc = LoadXMLResource("Data/elementPrefabs");
		foreach (XmlNode node in doc.ChildNodes) {
			// Each node needs both type and resource attributes; a repeated type makes
			// Hashtable.Add throw.
			resourceLookup.Add(node.Attributes["type"].InnerText, node.Attributes["resource"].InnerText);
		}

		// Check if the version check is locked down
		string levelStructure = string.Empty;
		// The layout choice is stored once and reused on later launches; a player with no saved
		// completions gets levelStructure.
		if (!PlayerPrefs.HasKey("keyLevelStructure")) {
			if (!PlayerPrefs.HasKey("keyLevelsComplete")) {
				levelStructure = "levelStructure";
			} else {
				List<int> complete = UtilsPlayerPrefs.DeserializeList<int>(PlayerPrefs.GetString("keyLevelsComplete"));
				levelStructure = complete.Contains(90) ? "levelStructure2" : "levelStructure";
			}
			
			PlayerPrefs.SetString("keyLevelStructure", levelStructure);
		} else {
			levelStructure = PlayerPrefs.GetString("keyLevelStructure");
		}
		
		// Get levels and build level structure
		LoadLevelData(levelStructure);

		// Signals
		_signalFrames = new Dictionary<int, SignalFrameVO>();
		_signalTypes = new Dictionary<string, SignalTypeVO>();

		// Signal frames
		XmlNode signalFrameNodes = LoadXMLResource("Data/signalFrames");
		foreach (XmlNode node in signalFrameNodes.ChildNodes) {
			SignalFrameVO vo = new SignalFrameVO(node);
			_signalFrames.Add(vo.id, vo);
		}

		// Signal types
		XmlNode signalTypeNodes = LoadXMLResource("Data/signalTypes");
		foreach (XmlNode node in signalTypeNodes.ChildNodes) {
			SignalTypeVO vo = new SignalTypeVO(node);
			_signalTypes.Add(vo.type, vo);
		}
	}

	/**
	 * Signals
	 */
	public static SignalFrameVO GetSignalFrame (int id)
	{
		if (_signalFrames == null) {
			SetupController();
		}

		return _signalFrames.ContainsKey(id) ? _signalFrames[id] : null;
	}

	public static SignalTypeVO GetSignalForType (string type)
	{
		if (_signalTypes == null) {
			SetupController();
		}

		return _signalTypes.ContainsKey(type) ? _signalTypes[type] : null;
	}

	public static int GetTotalStars ()
	{
		// Mirrors the completed-plus-objectives-minus-one sum in PlayerController.GetStars, so the
		// two totals are measured the same way.
		return _objectives.Count+_levels.Count-1;
	}

	public static int GetLevelIndex (int id)
	{
		return _levels.IndexOf(_levelLookup[id]);
	}

	/// <summary>
	/// Returns the level's position within that world's level array, or -1 when the world lacks it;
	/// an unknown world id throws KeyNotFoundException.
	/// </summary>
	public static int GetLevelIndex (int id, int worldId)
	{
		WorldVO world = _worldLookup[worldId];
		return Array.IndexOf(world.levels, id);
	}

	public static int GetWorldIndex (int id)
	{
		return _worlds.IndexOf(_worldLookup[id]);
	}

	public static int GetNumOfLevels ()
	{
		return _levels.Count;
	}

	public static LevelVO GetLevelForID (int id)
	{
		return (_levelLookup.ContainsKey(id)) ? _levelLookup[id] : null;
	}

	public static LevelVO GetLevelAt (int index)
	{
		// Out-of-range indices are clamped, not rejected: with 20 levels, -3 gives the first and
		// 25 the last.
		index = Mathf.Clamp(index, 0, _levels.Count-1);
		return _levels[index];
	}

	public static int GetNumOfObjectives ()
	{
		return _objectives.Count;
	}

	public static ObjectiveVO GetObjectiveAt(int index) {
		return (index >= 0 && index < _objectives.Count) ? _objectives[index] : null;
	}

	public static int GetNumOfWorlds ()
	{
		return _worlds.Count;
	}

	public static WorldVO GetWorldForID (int id)
	{
		if (_worldLookup == null) {
			SetupController();
		}
		// An unknown id yields a fresh placeholder world that is not stored in the lookup.
		return (_worldLookup.ContainsKey(id)) ? _worldLookup[id] : new WorldVO(id, "[Test World]");
	}

	public static WorldVO GetWorldAt (int index)
	{
		index = Mathf.Clamp(index, 0, _worlds.Count-1);
		return _worlds[index];
	}

	public static WorldVO GetPrevWorld (WorldVO world)
	{
		int index = _worlds.IndexOf(world);
		// A world not in the list gives IndexOf -1, so both neighbour getters return null for it,
		// as they do at the ends.
		return index - 1 >= 0 ? _worlds[index-1] : null;
	}

	public static WorldVO GetNextWorld (WorldVO world)
	{
		int index = _worlds.IndexOf(world);
		return (index >= 0 && index < _worlds.Count - 1) ? _worlds[index+1] : null;
	}
	
	private static XmlNode LoadXMLResource (string resource)
	{
		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.LoadXml(Resources.Load<TextAsset>(resource).ToString());
		// Callers treat the document's last top-level node as the root whose children are the
		// records.
		return xmlDoc.LastChild;
	}
}
