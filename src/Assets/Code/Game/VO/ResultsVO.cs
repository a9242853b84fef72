/*
 * Carries a level result in two stages. The constructor records the level and the objectives newly
 * met, and SetData later adds the star counts, unlocks and trophy flags. Until SetData runs, those
 * read as 0, null or false, so OverlayStars would start from 0 previous stars.
 */
using System.Collections.Generic;

/// The result of playing a level: what was met, filled in with what it earned by PlayerController.CompleteLevel.
public class ResultsVO
{
	public LevelVO level { get; private set; }
	public bool complete { get; private set; }
	public ObjectiveVO[] completedObjectives { get; private set; }

	public int starsPrevious { get; private set; }
	public int stars { get; private set; }
	public WorldVO unlockedWorld { get; private set; }
	public bool wasComplete { get; private set; }
	public List<LevelVO> unlockedLevels { get; private set; }
	public bool trophyNetworks { get; private set; }
	public bool trophyStars { get; private set; }

	public ResultsVO (LevelVO level, bool complete, ObjectiveVO[] completedObjectives)
	{
		this.level = level;
		this.complete = complete;
		this.completedObjectives = completedObjectives;
		this.unlockedLevels = new List<LevelVO>();
	}

	public void SetData (int starsPrevious, int stars, WorldVO unlockedWorld, bool wasComplete, List<LevelVO> unlockedLevels, bool trophyNetworks, bool trophyStars)
	{
		this.starsPrevious = starsPrevious;
		this.stars = stars;
		this.unlockedWorld = unlockedWorld;
		this.wasComplete = wasComplete;
		// Replaces the list reference set in the constructor rather than filling it, so the
		// caller's list is the one kept.
		this.unlockedLevels = unlockedLevels;
		this.trophyNetworks = trophyNetworks;
		this.trophyStars = trophyStars;
	}
}
