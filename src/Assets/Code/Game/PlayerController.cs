/*
 * Keeps the player's progress in static fields: last played level, completed level ids, completed
 * objective ids, seen shape ids and per-level play counts. Load fills them from PlayerPrefs
 * strings and falls back to an empty, saved profile if any read fails. Each mutating call then
 * writes the whole set back through Save. Star totals, unlock rules and completion checks combine
 * this state with level and world data from DataController. CompleteLevel snapshots the state
 * before and after recording a result, so the result can report what changed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerController : MonoBehaviour
{
	private static int _lastPlayed;
	private static List<int> _seenShapes;
	private static List<int> _completed;
	private static List<int> _objectives;
	private static Dictionary<int, int> _playCount;
	
	protected void Awake ()
	{
		Load();
	}

	public static bool IsCheatAllUnlocked {
		get {
			return PlayerPrefs.HasKey("keyCheatUnlockAll");
		}
	}

	/// <summary>
	/// A negative id means nothing played, which is what Reset sets; other ids go through
	/// DataController.GetLevelForID, which returns null for an unknown id.
	/// </summary>
	public static LevelVO lastPlayed {
		get {
			return _lastPlayed < 0 ? null : DataController.GetLevelForID(_lastPlayed);
		}
	}
	
	public static void Reset ()
	{
		_lastPlayed = -1;
		_playCount = new Dictionary<int, int>();
		_completed = new List<int>();
		_objectives = new List<int>();
		_seenShapes = new List<int>();

		// Reset clears only these prefs keys and the in-memory lists; the lists reach storage on
		// the next Save.
		PlayerPrefs.DeleteKey("keyCheatUnlockAll");
		PlayerPrefs.DeleteKey("keyHelpGroup");
		PlayerPrefs.DeleteKey("keyHelpPage");
		PlayerPrefs.SetInt("keyTooltipNoSignals", 0);

		AchievementController.ClearAchievements();
	}

	public static void Save ()
	{
		PlayerPrefs.SetInt("keyLastPlayed", _lastPlayed);
		PlayerPrefs.SetString("keyAppSaveVersion", "1.2.1");

		PlayerPrefs.SetString("keyLevelsPlayed", UtilsPlayerPrefs.SerializeDictionary(_playCount));
		PlayerPrefs.SetString("keyLevelsComplete", UtilsPlayerPrefs.SerializeList(_completed));
		PlayerPrefs.SetString("keyObjectives", UtilsPlayerPrefs.SerializeList(_objectives));
		PlayerPrefs.SetString("keyShapes", UtilsPlayerPrefs.SerializeList(_seenShapes));
	}

	public static void Load ()
	{
		// Any exception while reading or deserializing discards all progress, and Reset followed
		// by Save writes an empty profile over it.
		try {
			_lastPlayed = PlayerPrefs.GetInt("keyLastPlayed");
			_completed = UtilsPlayerPrefs.DeserializeList<int>(PlayerPrefs.GetString("keyLevelsComplete"));
			_objectives = UtilsPlayerPrefs.DeserializeList<int>(PlayerPrefs.GetString("keyObjectives"));
			_seenShapes = UtilsPlayerPrefs.DeserializeList<int>(PlayerPrefs.GetString("keyShapes"));

			_playCount = UtilsPlayerPrefs.DeserializeDictionary<int,int>(PlayerPrefs.GetString("keyLevelsPlayed"));
		} catch {
			Reset();
			Save();
		}
	}

	public static void UnlockAll ()
	{
		PlayerPrefs.SetInt("keyCheatUnlockAll", 1);
	}

	/// <summary>
	/// Marks levels complete in DataController order, along with each level's first objective,
	/// until the total star count reaches the unlock threshold of the world with id 6. The
	/// threshold is checked before each level, so one pass can add up to two stars past it.
	/// </summary>
	public static void UnlockCell ()
	{
		WorldVO world = DataController.GetWorldForID(6);
		for (int i = 0, length = DataController.GetNumOfLevels(); i < length; i++) {
			if (GetStars() >= world.starsToUnlock) {
				break;
			}
			
			LevelVO level = DataController.GetLevelAt(i);
			if (!IsLevelComplete(level)) {
				_completed.Add(level.id);
			}
			
			if (level.objectives.Length > 0) {
				ObjectiveVO objective = level.objectives[0];
				if (!IsObjectiveComplete(objective)) {
					_objectives.Add(objective.id);
				}
			}
		}
		
		Save();
	}

	public static int GetPlayCount (LevelVO level)
	{
		return _playCount.ContainsKey(level.id) ? _playCount[level.id] : 0;
	}

	public static int GetLevelCompleteCount ()
	{
		return _completed.Count;
	}

	public static int GetObjectiveCompleteCount ()
	{
		return _objectives.Count;
	}
	
	public static int GetObjectiveCompleteCount (LevelVO vo) {
		int num = 0;
		for (int i = 0, length = vo.objectives.Length; i < length; i++) {
			if (IsObjectiveComplete(vo.objectives[i])) {
				num++;
			}
		}
		return num;
	}

	public static int GetStars ()
	{
		return _completed.Count + -1 + _objectives.Count; // Must 'remove' number of levels that only have star - assuming they are behind a lock
	}

	public static int GetStars (WorldVO world)
	{
		int num = 0;
		for (int i = 0, length = world.levels.Length; i < length; i++) {
			LevelVO level = DataController.GetLevelForID(world.levels[i]);
			num += GetStars(level);
		}
		
		return num;
	}

	/// <summary>
	/// Counts one star for completing the level and one per completed objective; e.g. a completed
	/// level with 2 of 3 objectives gives 3.
	/// </summary>
	public static int GetStars (LevelVO level)
	{
		int num = 0;
		if (IsLevelComplete(level)) {
			num++;
		}

		for (int i = 0, length = level.objectives.Length; i < length; i++) {
			if (IsObjectiveComplete(level.objectives[i])) {
				num++;
			}
		}

		return num;
	}
	
	public static bool IsFirstTimePlay ()
	{
		return (_completed == null || _completed.Count == 0);
	}

	public static bool IsObjectiveComplete (ObjectiveVO vo)
	{
		return _objectives.Contains(vo.id);
	}

	/// <summary>
	/// The cheat unlock always wins. Otherwise the level's world must be unlocked by stars; then a
	/// level with no previous levels is open, and any other level needs at least one completed
	/// previous level.
	/// </summary>
	public static bool IsLevelUnlocked (LevelVO level)
	{
		if (IsCheatAllUnlocked) {
			return true;
		}
		
		WorldVO world = DataController.GetWorldForID(level.worldID);
		if (IsWorldUnlocked(world)) {
			// Check if any of the previous levels have been completed
			List<int> prev = level.GetPrevLevels();
			int i = 0;
			int num = prev.Count;
			if (num == 0) {
				return true;
			}
			
			for ( ; i < num; i++) {
				LevelVO levelVO = DataController.GetLevelForID(prev[i]);
				if (IsLevelComplete(levelVO)) {
					return true;
				}
			}
		}

		return false;
	}

	public static bool IsLevelPlayed (LevelVO level)
	{
		return _playCount.ContainsKey(level.id) && _playCount[level.id] > 0;
	}

	public static bool IsLevelComplete (LevelVO level)
	{
		return _completed.Contains(level.id);
	}

	public static bool IsWorldUnlocked (WorldVO world)
	{
		return IsCheatAllUnlocked || GetStars() >= world.starsToUnlock;
	}

	public static bool IsWorldPlayed (WorldVO world)
	{
		for (int i = 0, length = world.levels.Length; i < length; i++) {
			int level = world.levels[i];
			if (_playCount.ContainsKey(level) && _playCount[level] > 0) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// A world with no levels counts as complete, as does one whose every level id is in the
	/// completed list. Objectives are not considered here, unlike IsWorldFullyComplete.
	/// </summary>
	public static bool IsWorldComplete (WorldVO world)
	{
		for (int i = 0, length = world.levels.Length; i < length; i++) {
			if (!_completed.Contains(world.levels[i])) {
				return false;
			}
		}
		
		return true;
	}
	
	public static bool IsWorldFullyComplete (WorldVO world)
	{
		for (int i = 0, length = world.levels.Length; i < length; i++) {
			int levelID = world.levels[i];
			LevelVO level = DataController.GetLevelForID(levelID);
			if (!_completed.Contains(levelID) || GetObjectiveCompleteCount(level) < level.objectives.Length) {
				return false;
			}
		}
		
		return true;
	}

	public static bool HasSeenShape (int worldID)
	{
		// Shapes are keyed by world id; the cheat flag reports every shape as seen.
		return IsCheatAllUnlocked || _seenShapes.Contains(worldID);
	}

	public static void SeenShape (int worldID)
	{
		_seenShapes.Add(worldID);
		Save();
	}

	public static void PlayLevel (LevelVO level)
	{
		_lastPlayed = level.id;
		
		// Update count
		if (!_playCount.ContainsKey(level.id)) {
			_playCount.Add(level.id, 1);
		} else {
			_playCount[level.id]++;
		}

		Save();
	}

	public static void CompleteLevel (ResultsVO result)
	{
		LevelVO level = result.level;

		// These values are captured before the result is applied, so they can be compared with the
		// state afterwards; locked next levels are gathered only for a completed result.
		WorldVO lockedWorld = GetLockedWorld();
		List<LevelVO> prevLockedNext = result.complete ? GetLockedNextLevels(level) : new List<LevelVO>();
		WorldVO prevWorld = DataController.GetWorldForID(level.worldID);
		bool levelAlreadyComplete = IsLevelComplete(level);
		bool worldAlreadyComplete = IsWorldComplete(prevWorld);
		bool hadNetworkTrophies = AchievementController.HasTrophyNetworks;
		bool hadStarTrophies = AchievementController.HasTrophyStars;
		int prevSavedStars = GetStars();

		if (result.complete) {
			if (!_completed.Contains(level.id)) {
				_completed.Add(level.id);
			}
		}

		// Add all completed objectives
		for (int i = 0, length = result.completedObjectives.Length; i < length; i++) {
			ObjectiveVO objective = result.completedObjectives[i];
			if (!IsObjectiveComplete(objective)) {
				_objectives.Add(objective.id);

				// Track objective complete
				AnalyticsController.TrackObjectiveComplete(objective);
			}
		}

		// Only the first locked world in list order is checked, so the result reports at most one
		// newly unlocked world.
		WorldVO unlockedWorld = lockedWorld != null && IsWorldUnlocked(lockedWorld) ? lockedWorld : null;
		if (unlockedWorld != null) {
			// Track unlocking this world
			AnalyticsController.TrackWorldUnlocked(unlockedWorld);
		}

		if (IsWorldComplete(prevWorld) && !worldAlreadyComplete) {
			// Track world complete
			AnalyticsController.TrackWorldComplete(prevWorld);
		}

		// Achievements are updated before SetData, so each trophy flag passed on is true only when
		// that trophy appeared during this call.
		AchievementController.UpdateAchievements(level.worldID);
		result.SetData(prevSavedStars, GetStars(), unlockedWorld, levelAlreadyComplete, prevLockedNext, (!hadNetworkTrophies && AchievementController.HasTrophyNetworks), (!hadStarTrophies && AchievementController.HasTrophyStars));
		
		Save();
	}

	/**
	 * Helper methods
	 */
	private static WorldVO GetLockedWorld ()
	{
		for (int i = 0, length = DataController.GetNumOfWorlds(); i < length; i++) {
			WorldVO world = DataController.GetWorldAt(i);
			
			if (!IsWorldUnlocked(world)) {
				return world;
			}
		}
		
		return null;
	}

	private static List<LevelVO> GetLockedNextLevels (LevelVO level)
	{
		List<LevelVO> levels = new List<LevelVO>();
		for (int i = 0, length = level.next.Length; i < length; i++) {
			LevelVO next = DataController.GetLevelForID(level.next[i]);
			if (next != null && !IsLevelUnlocked(next)) {
				levels.Add(next);
			}
		}

		return levels;
	}
}
