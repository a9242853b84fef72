/*
 * Keeps achievement flags in PlayerPrefs and, in the web build, pushes progress stats to
 * Kongregate. Connect starts a sign-in with Unity's Social service on mobile, or a Kongregate
 * connection in the web player, and the success callbacks of both end in UpdateAchievements. That
 * method submits Kongregate stats when running there, then checks whether every star and every
 * level has been earned. The first time each goal is reached it writes a flag of 1 under the
 * achievement key and logs an analytics event. The HasTrophy properties read those flags back, and
 * ClearAchievements deletes them.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public static class AchievementController
{
	/// <summary>
	/// These strings are the PlayerPrefs keys under which earned flags are stored; all of the
	/// achievement keys are removed by ClearAchievements.
	/// </summary>
	public const string kAchievement_AllStars = "iaAc_AllStars";
	public const string kAchievement_AllNetworks = "iaAc_AllNetworks";
	
	public const string kAchievement_Telegraph = "iaAc_Telegraph";
	public const string kAchievement_Telephone = "iaAc_Telephone";
	public const string kAchievement_Computer = "iaAc_Computer";
	public const string kAchievement_Broadcast = "iaAc_Broadcast";
	public const string kAchievement_Satellite = "iaAc_Satellite";
	public const string kAchievement_Cellular = "iaAc_Cellular";
	public const string kAchievement_Advanced = "iaAc_Advanced";
	
	public const string kLeaderboard_Stars = "iaLb_Stars";
	
	/*
	 * Kongregate Stats
	 * ---
	 * 
	 * stars - total number of stars
	 * levelsComplete - total number of networks solved
	 * objectivesComplete - total number of objectives completed
	 * threeStarLevelsComplete - the number of networks where all objectives were complete
	 * 
	 * <WORLD>Complete
	 * - 1 or 0 if complete
	 * <WORLD>Unlocked
	 * - 1 or 0 if unlocked
	 * <WORLD>AllStars
	 * - 1 or 0 if all possible stars earned for that world
	 * 
	 * World Names - telegraph, telephone, computer, broadcast, satellite, cellular, advanced 
	 */
	
	
	public static bool HasTrophyStars
	{
		// True only when the key exists and holds 1; a missing key reads as not earned.
		get { return PlayerPrefs.HasKey(kAchievement_AllStars) && PlayerPrefs.GetInt(kAchievement_AllStars) == 1; }
	}
	
	public static bool HasTrophyNetworks
	{
		get { return PlayerPrefs.HasKey(kAchievement_AllNetworks) && PlayerPrefs.GetInt(kAchievement_AllNetworks) == 1; }
	}
	
	public static void Connect()
	{
		// Sign-in is skipped when the user is already authenticated or offline. On success,
		// HandleAuthentication and then HandleLoadAchievements lead to UpdateAchievements.
		if (ApplicationController.platform == Platform.Mobile && !Social.localUser.authenticated && ApplicationController.HasInternetConnection)
		{
			Social.localUser.Authenticate(HandleAuthentication);
		}
		else if (Application.isWebPlayer && !KongregateAPI.instance.IsConnected)
		{
			// The handler is attached before Connect so that a connection completing inside
			// Connect still triggers UpdateAchievements.
			KongregateAPI.instance.EventConnected += HandleKongregateConnected;
			KongregateAPI.instance.Connect();
		}
	}
	
	public static void ClearAchievements()
	{
		// Only the local flags are removed. Connect re-runs the checks only if it starts a new
		// sign-in or connection, so in an already connected session the flags stay cleared until
		// UpdateAchievements is next called.
		PlayerPrefs.DeleteKey(kAchievement_AllStars);
		PlayerPrefs.DeleteKey(kAchievement_AllNetworks);

		PlayerPrefs.DeleteKey(kAchievement_Telegraph);
		PlayerPrefs.DeleteKey(kAchievement_Telephone);
		PlayerPrefs.DeleteKey(kAchievement_Computer);
		PlayerPrefs.DeleteKey(kAchievement_Broadcast);
		PlayerPrefs.DeleteKey(kAchievement_Satellite);
		PlayerPrefs.DeleteKey(kAchievement_Cellular);
		PlayerPrefs.DeleteKey(kAchievement_Advanced);
		
		Connect();
	}
	
	public static void UpdateAchievements(int worldID)
	{
		// Stats are submitted before the flag checks and only inside Kongregate; the flag checks
		// run on every platform.
		if (KongregateAPI.instance.IsKongregate)
		{
			TestKongregate();
		}
		
		TestStarsComplete();
		TestNetworksComplete();
	}
	
	private static void TestWorldComplete(int worldID, string achievementID)
	{
		WorldVO world = DataController.GetWorldForID(worldID);
		
		float total = 0;
		
		for (int i = 0, j = world.levels.Length; i < j; i++)
		{
			LevelVO level = DataController.GetLevelForID(world.levels[i]);
			
			if (PlayerController.IsLevelComplete(level)) total ++;
		}
		
		total /= world.levels.Length;
		total *= 100f;
		
		if (total >= 100f && !PlayerPrefs.HasKey(achievementID))
		{
			AnalyticsController.TrackAchievementComplete(world.name);
			
			PlayerPrefs.SetInt(achievementID, 1);
		}
	}
	
	private static void TestStarsComplete()
	{
		// total is a float, so the division keeps the fraction: 44 of 45 stars gives 97.8 and is
		// not awarded, while 45 of 45 gives 100.
		float total = PlayerController.GetStars();
		total /= DataController.GetTotalStars();
		total *= 100f;
		
		if (total >= 100)
		{
			// The analytics event goes out only while the key is still absent, so it fires once;
			// rewriting the flag afterwards changes nothing.
			if (!PlayerPrefs.HasKey(kAchievement_AllStars))
			{
				AnalyticsController.TrackAchievementComplete("All Stars");
			}
			
			PlayerPrefs.SetInt(kAchievement_AllStars, 1);
		}
	}
	
	private static void TestNetworksComplete()
	{
		float total = 0;
		
		// Counts completed levels across all worlds by index, and every level is needed: 59 of 60
		// gives 98.3 and fails.
		for (int i = 0, j = DataController.GetNumOfLevels(); i < j; i++)
		{
			LevelVO level = DataController.GetLevelAt(i);
			
			if (PlayerController.IsLevelComplete(level)) total ++;
		}
		
		total /= DataController.GetNumOfLevels();
		total *= 100f;
		
		if (total >= 100f)
		{
			if (!PlayerPrefs.HasKey(kAchievement_AllNetworks))
			{
				AnalyticsController.TrackAchievementComplete("All Networks");
			}
			
			PlayerPrefs.SetInt(kAchievement_AllNetworks, 1);
		}
	}
	
	private static void TestKongregate()
	{
		int threeStarCount = 0;
		
		for (int i = 0, j = DataController.GetNumOfLevels(); i < j; i++)
		{
			LevelVO level = DataController.GetLevelAt(i);
			
			// A level counts as three-star only when it has exactly two objectives and both are
			// complete; levels with any other number of objectives are never counted.
			if (level.objectives.Length == 2 && PlayerController.GetObjectiveCompleteCount(level) == 2)
			{
				threeStarCount ++;
			}
		}
		
		// These totals come straight from PlayerController; only the three-star count is worked
		// out here.
		KongregateAPI.instance.SubmitStat("stars", PlayerController.GetStars());
		KongregateAPI.instance.SubmitStat("levelsComplete", PlayerController.GetLevelCompleteCount());
		KongregateAPI.instance.SubmitStat("objectivesComplete", PlayerController.GetObjectiveCompleteCount());
		KongregateAPI.instance.SubmitStat("threeStarLevelsComplete", threeStarCount);
		
		// World IDs 1 to 7 are fixed here and must match the stat name prefixes used below, or a
		// world's stats would be reported under another world's name.
		WorldVO telegraph = DataController.GetWorldForID(1);
		WorldVO telephone = DataController.GetWorldForID(2);
		WorldVO computer = DataController.GetWorldForID(3);
		WorldVO broadcast = DataController.GetWorldForID(4);
		WorldVO satellite = DataController.GetWorldForID(5);
		WorldVO cellular = DataController.GetWorldForID(6);
		WorldVO advanced = DataController.GetWorldForID(7);
		
		// Worlds Complete
		KongregateAPI.instance.SubmitStat("telegraphComplete", PlayerController.IsWorldComplete(telegraph) ? 1 : 0);
		KongregateAPI.instance.SubmitStat("telephoneComplete", PlayerController.IsWorldComplete(telephone) ? 1 : 0);
		KongregateAPI.instance.SubmitStat("computerComplete", PlayerController.IsWorldComplete(computer) ? 1 : 0);
		KongregateAPI.instance.SubmitStat("broadcastComplete", PlayerController.IsWorldComplete(broadcast) ? 1 : 0);
		KongregateAPI.instance.SubmitStat("satelliteComplete", PlayerController.IsWorldComplete(satellite) ? 1 : 0);
		KongregateAPI.instance.SubmitStat("cellularComplete", PlayerController.IsWorldComplete(cellular) ? 1 : 0);
		KongregateAPI.instance.SubmitStat("advancedComplete", PlayerController.IsWorldComplete(advanced) ? 1 : 0);
		
		// Worlds Unlocked / Started
		KongregateAPI.instance.SubmitStat("telegraphUnlocked", PlayerController.IsWorldUnlocked(telegraph) ? 1 : 0);
		KongregateAPI.instance.SubmitStat("telephoneUnlocked", PlayerController.IsWorldUnlocked(telephone) ? 1 : 0);
		KongregateAPI.instance.SubmitStat("computerUnlocked", PlayerController.IsWorldUnlocked(computer) ? 1 : 0);
		KongregateAPI.instance.SubmitStat("broadcastUnlocked", PlayerController.IsWorldUnlocked(broadcast) ? 1 : 0);
		KongregateAPI.instance.SubmitStat("satelliteUnlocked", PlayerController.IsWorldUnlocked(satellite) ? 1 : 0);
		KongregateAPI.instance.SubmitStat("cellularUnlocked", PlayerController.IsWorldUnlocked(cellular) ? 1 : 0);
		KongregateAPI.instance.SubmitStat("advancedUnlocked", PlayerController.IsWorldUnlocked(advanced) ? 1 : 0);
		
		// Worlds All Stars
		KongregateAPI.instance.SubmitStat("telegraphAllStars", PlayerController.IsWorldFullyComplete(telegraph) ? 1 : 0);
		KongregateAPI.instance.SubmitStat("telephoneAllStars", PlayerController.IsWorldFullyComplete(telephone) ? 1 : 0);
		KongregateAPI.instance.SubmitStat("computerAllStars", PlayerController.IsWorldFullyComplete(computer) ? 1 : 0);
		KongregateAPI.instance.SubmitStat("broadcastAllStars", PlayerController.IsWorldFullyComplete(broadcast) ? 1 : 0);
		KongregateAPI.instance.SubmitStat("satelliteAllStars", PlayerController.IsWorldFullyComplete(satellite) ? 1 : 0);
		KongregateAPI.instance.SubmitStat("cellularAllStars", PlayerController.IsWorldFullyComplete(cellular) ? 1 : 0);
		KongregateAPI.instance.SubmitStat("advancedAllStars", PlayerController.IsWorldFullyComplete(advanced) ? 1 : 0);
	}
	
	private static void HandleAuthentication(bool success)
	{
		if (success)
		{
			Debug.Log("Social: Connected");
			
			// The loaded achievements are not inspected; this callback only triggers the local
			// checks.
			Social.LoadAchievements(HandleLoadAchievements);
		}
		else
		{
			Debug.Log("Social: Failed to connect");
		}
	}
	
	private static void HandleKongregateConnected(KongregateAPI sender)
	{
		// The sender is unused; every completed Kongregate connection re-runs the stat submission
		// and the flag checks.
		UpdateAchievements(0);
	}
	
	private static void HandleLoadAchievements(IAchievement[] achievements)
	{
		UpdateAchievements(1);
	}
	
	private static void HandleAchievementReported(bool success)
	{
	}
	
	private static void HandleAchievementsReset(bool success)
	{
	}
	
}
