/// Application Defs
/// - constants that are shared across the application
public static class ApplicationDefs
{
	/// <summary>
	/// These strings are the names the data is stored under. Renaming one leaves anything saved
	/// under the old name unreachable.
	/// </summary>
	public const string KEY_APP_SAVE_VERSION		= "keyAppSaveVersion";		// the loaded app's version, for auto upgrade

	public const string KEY_LEVEL_STRUCTURE			= "keyLevelStructure";		// the level structure per-world
	public const string KEY_LEVELS_PLAYED			= "keyLevelsPlayed";		// if a level has been played
	public const string KEY_LEVELS_COMPLETE			= "keyLevelsComplete";		// if a level is complete
	public const string KEY_LAST_PLAYED				= "keyLastPlayed";			// the last played levelID

	public const string KEY_OBJECTIVES				= "keyObjectives";			// the objectives per-level
	public const string KEY_SHAPES					= "keyShapes";				// the level signal shapes per-level

	public const string KEY_HELP_GROUP				= "keyHelpGroup";			// help signal group per-level
	public const string KEY_HELP_PAGE				= "keyHelpPage";			// help page per-level

	/// <summary>
	/// The stored name is "keyAnalyticsClientID", not the constant's name, so changing the string
	/// loses the stored ID.
	/// </summary>
	public const string KEY_CLIENT_ID				= "keyAnalyticsClientID";	// the ID of the player account
	public const string KEY_TRACKING_SESSIONS		= "keyTrackingSessions";
	public const string KEY_TRACKING_ANALYTICS		= "keyTrackingAnalytics";

	public const string KEY_ACHIEVEMENTS_ENABLED	= "keyAchievementsEnabled";
	public const string KEY_TOOLTIP_NOSIGNALS		= "keyTooltipNoSignals";

	public const string KEY_AUDIO_FX				= "keyAudioFX";
	public const string KEY_AUDIO_MUSIC				= "keyAudioMusic";

	public const string KEY_CHEAT_UNLOCK_ALL		= "keyCheatUnlockAll";

	/// <summary>
	/// These config values are static, not const, so they can be overwritten at runtime. Until then
	/// these defaults apply. The blacklist starts empty rather than null, so it can be looped over
	/// without a null check.
	/// </summary>
	public static bool CONFIG_BANNER_ENABLED = false;
	public static bool CONFIG_APPS_ENABLED = true;
	public static string CONFIG_BANNER_TEXT = string.Empty;
	public static string CONFIG_BANNER_URL = string.Empty;
	public static string[] CONFIG_HOST_BLACKLIST = new string[0];

	public const string KEY_CONFIG_BANNER_ENABLED	= "keyConfigBannerEnabled";
	public const string KEY_CONFIG_BANNER_TEXT		= "keyConfigBannerText";
	public const string KEY_CONFIG_BANNER_URL		= "keyConfigBannerURL";

	public const string URL_APP_STORE		= "http://itunes.apple.com/app/idYOUR_APP_STORE_ID";
	public const string URL_GOOGLE_PLAY		= "http://play.google.com/store/apps/details?id=YOUR_PACKAGE_ID";
	public const string URL_MUSEUM			= "http://www.partner-exhibit.example/";
	public const string URL_MUSEUM_TC		= "http://www.partner-exhibit.example/about_us/contact_us/privacy_policy.aspx";
	public const string URL_INFORMATION_AGE	= "http://www.partner-exhibit.example/informationage";
	public const string URL_CONFIG			= "http://game-config.example/config.xml";
}
