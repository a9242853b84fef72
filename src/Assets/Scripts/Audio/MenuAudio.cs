/*
 * Plays the menu, level-select, in-game, level-complete and trophy music, plus short interface
 * sounds, all from one component. Looping music is kept on a shared clock (loopTime), so a source
 * started at any moment is set to the matching point in the loop. Volumes are not set directly:
 * HOTween tweens the volumeScale properties by name, and Update copies them onto the sources each
 * frame while the matching _playing flag is set. One title source is shared by the title loop, the
 * in-game loop and the big trophy loop. Every source started through PlaySource is registered so
 * that toggling music can stop it and restart it in sync.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class MenuAudio : MonoBehaviour {

	// const

	public const string kTrophyEventAssets = "Audio/Events/Trophies/";
	public const string kTrophyLoopAssets = "Audio/Loops/Trophies/";
	public const string kGameLoops = "Audio/Loops/In Game/";
	public const string kMenuLoops = "Audio/Loops/Menus/";
	public const string kCompleteLoops = "Audio/Loops/Level Complete/";

	/// <summary>
	/// One full music loop lasts 27.997 s and is split into 24 sections, so each section is about
	/// 1.1665 s.
	/// </summary>
	public const float kLoopLength			= 27.997f;
	public const float kLoopSections		= 24f;
	public const float kLoopSectionLength 	= kLoopLength / kLoopSections;
	public float changeTime					= 1.6f;

	/// <summary>
	/// Seconds without a GameInteraction call before the in-game loop fades back in from Update.
	/// </summary>
	public const float kBackgroundGameGap	= 2f;
	public float fadeTime					= 2f;
	
	public float loopWidthOverhang			= 100f;

	// public

	public AudioClip loopTelegraph;
	public AudioClip loopTelephone;
	public AudioClip loopComputer;
	public AudioClip loopBroadcast;
	public AudioClip loopSatellite;
	public AudioClip loopCellular;
	public AudioClip loopAdvanced;
	public AudioClip loopTrophy1;
	public AudioClip loopTrophy2;
	public AudioClip loopLocked;
	
	public AudioClip unlock;
	public AudioClip starAward;
	public AudioClip levelStart;
	public AudioClip prompt;
	public AudioClip overlayIn;
	public AudioClip swipe;

	// public var

	public static float loopTime {
		// Position in seconds inside the shared loop, measured from _timeOffset, so it runs 0 to
		// just under 27.997 and then wraps.
		get { return (Time.time - _timeOffset) % kLoopLength; }
	}
	public static int loopIndex {
		// Current section, 0 to 23; for example loopTime 5.0 gives floor(5.0 / 1.1665) = 4.
		get { return Mathf.FloorToInt(loopTime / kLoopSectionLength); }
	}
	public static int loopIndexA {
		// Rounds the section down to an even number, so sections 4 and 5 both give 4.
		get { var temp = loopIndex; return temp % 2 == 1 ? temp-1 : temp; }
	}
	public static int loopIndexB {
		// Rounds the section up to an odd number, so sections 4 and 5 both give 5.
		get { var temp = loopIndex; return temp % 2 == 1 ? temp : temp+1; }
	}
	public static int harmonicIndex {
		// Index of the current pair of sections, 0 to 11, each pair about 2.333 s long.
		get { return Mathf.FloorToInt(loopTime / (kLoopSectionLength * 2)); }
	}
	public static float harmonicOffset {
		// Seconds elapsed inside the current pair of sections.
		get { return loopTime % (kLoopSectionLength * 2); }
	}

	public static MenuAudio instance{
		get {
			// Creates a new GameObject with this component when none exists yet; Awake then
			// replaces _instance with the new component.
			if ( _instance == null ){
				GameObject go = new GameObject("MenuAudio");
				_instance = go.AddComponent<MenuAudio>();
			}
			return _instance;
		}
	}

	public float volumeScaleTitles { get; set; }
	public float volumeScaleLevels { get; set; }
	public float volumeScaleComplete { get; set; }

	/// <summary>
	/// Exposes the title source, which also carries the in-game loop.
	/// </summary>
	public AudioSource sourceGame { get { return _sourceTitle; } }

	public bool IsInGame{ get{ return _playingGame; } }
	
	// private

	private static MenuAudio _instance;
	/// <summary>
	/// Time.time at which the shared loop counts as zero; SetTimbreIndex, PlayTrophyOverlay,
	/// StopTrophyOverlay and FadeTitleIn move it.
	/// </summary>
	private static float _timeOffset;

	private AudioClip _loopTitle;
	private AudioClip _loopGame;
	private AudioClip _loopLevelComplete;
	private AudioClip _loopTrophy1Big;
	private AudioClip _loopTrophy2Big;
	private AudioClip _unlockTrophyLevels;
	private AudioClip _unlockTrophyStars;
	private AudioClip _cheers;

	private bool _playingLevels;
	private bool _playingComplete;
	private bool _playingTitles;
	private bool _playingGame;
	
	private bool _playingTrophyBig;
	
	private bool _gameActive;
	private float _lastGameInteraction;

	private Tweener _tweenLevels;
	private Tweener _tweenTitle;
	private Tweener _tweenComplete;

	private AudioSource _sourceTitle;
	private AudioSource _sourceComplete;

	/// <summary>
	/// One entry per world after world 0, then the blue and gold trophy loops in the last two
	/// slots.
	/// </summary>
	private SourceScale[] _worldSources;
	/// <summary>
	/// Sources started through PlaySource and not yet stopped through StopSource, with what is
	/// needed to restart them when music is toggled back on.
	/// </summary>
	private Dictionary<AudioSource,SourceCache> _playing;
	
	// functions

	protected void Awake()
	{
		_instance = this;
		_playing = new Dictionary<AudioSource,SourceCache>();
		_playingTitles = false;
		_playingLevels = false;
		_playingComplete = false;
		volumeScaleTitles = 0;
		volumeScaleLevels = 0;
		volumeScaleComplete = 0;

		// Both sources start silent; Update raises their volume only while a fade is running for
		// them.
		_sourceTitle = AudioController.CreateAudioSource(transform, "Title", true);
		_sourceTitle.volume = 0;

		_sourceComplete = AudioController.CreateAudioSource(transform, "Complete", true);
		_sourceComplete.volume = 0;


		var start = 1;
		var length = DataController.GetNumOfWorlds();
		_worldSources = new SourceScale[length+1];
		// The loop starts at world 1, so world 0 gets no source and world i goes to slot i-1; with
		// 8 worlds, worlds 1 to 7 fill slots 0 to 6.
		for (; start < length; start++) {
			var world = DataController.GetWorldAt (start);
			_worldSources[start-1] = CreateSource ("World"+world.name, GetClipForWorld(world.id), world);
		}
		// After the loop, start equals the world count, so with 8 worlds the blue trophy loop goes
		// to slot 7 and the gold one to slot 8.
		_worldSources[start-1] = CreateSource ("TrophyLevels", loopTrophy1, null);
		_worldSources[start  ] = CreateSource ("TrophyStars",  loopTrophy2, null);

		AudioController.EventMusicToggled += HandleEventMusicToggled;
	}

	public void LoadTrophyBlueAssets() {
		// The unlock clip doubles as the loaded marker, so repeat calls load nothing.
		if ( _unlockTrophyLevels != null ){
			return;
		}
		//trophy events

		_unlockTrophyLevels = (AudioClip) Resources.Load(kTrophyEventAssets+"blue-trophy-unlock", typeof(AudioClip));

		//trophy backgrounds

		_loopTrophy1Big = (AudioClip) Resources.Load(kTrophyLoopAssets+"blue-trophy-BIG", typeof(AudioClip));
	}

	/// <summary>
	/// Loads the gold trophy clips once; _unlockTrophyStars marks whether they are loaded.
	/// </summary>
	public void LoadTrophyGoldAssets() {
		if ( _unlockTrophyStars != null ){
			return;
		}
		//trophy events

		_unlockTrophyStars = (AudioClip) Resources.Load(kTrophyEventAssets+"gold-trophy-unlock", typeof(AudioClip));
		_cheers = (AudioClip) Resources.Load(kTrophyEventAssets+"gold-trophy-cheer", typeof(AudioClip));
		
		//trophy backgrounds

		_loopTrophy2Big = (AudioClip) Resources.Load(kTrophyLoopAssets+"gold-trophy-BIG", typeof(AudioClip));
	}

	/// <summary>
	/// Unloads only after a matching load, then clears the fields so a later load reads the clips
	/// again.
	/// </summary>
	public void UnloadTrophyBlueAssets() {
		if ( _unlockTrophyLevels == null ){
			return;
		}
		//trophy events
		
		Resources.UnloadAsset(_unlockTrophyLevels);
		Resources.UnloadAsset(_loopTrophy1Big);
		
		_unlockTrophyLevels = null;
		_loopTrophy1Big = null;
	}

	public void UnloadTrophyGoldAssets() {
		if ( _unlockTrophyStars == null ){
			return;
		}
		//trophy events
		
		Resources.UnloadAsset(_unlockTrophyStars);
		Resources.UnloadAsset(_cheers);
		
		//trophy backgrounds
		
		Resources.UnloadAsset(_loopTrophy2Big);

		_unlockTrophyStars = null;
		_cheers = null;
		_loopTrophy2Big = null;
	}


	private SourceScale CreateSource(string name, AudioClip clip, WorldVO world) {
		var ret = AudioController.CreateAudioSource(transform, name, true);
		ret.clip = clip;
		// Only the source named "TrophyLevels" without a world is flagged, so IsUnlocked checks
		// the network trophy for it and the star trophy for the other one.
		return new SourceScale (ret, clip, world, world == null && name == "TrophyLevels");
	}

	protected void Update()
	{
		// Music off forces these volumes to zero while the tweens keep running, so turning music
		// back on restores the tweened level.
		var musicScale = AudioController.IsMusicEnabled ? 1 : 0;

		if ( _playingTitles || _playingTrophyBig ){
			_sourceTitle.volume = volumeScaleTitles*musicScale;
		}
		if ( _playingComplete ){
			_sourceComplete.volume = volumeScaleComplete*musicScale;
		}

		if (_playingLevels) {
			UpdateSourceVolumes();
		}

		// Runs each frame once the gap has passed; FadeGameInFast returns at once when the loop is
		// already active, so the tween is not restarted.
		if ( _playingGame && Time.time - _lastGameInteraction >= kBackgroundGameGap ) {
			FadeGameInFast();
		}
	}

	/// <summary>
	/// Stops every level-select source and drops its clip; UpdateSourceClips puts the clips back.
	/// </summary>
	public void UnloadMenuLoops() {
		for (int i = 0, l = _worldSources.Length; i < l; i++) {
			var sc = _worldSources [i];
			StopSource (sc.source);
			sc.source.clip = null;
		}
	}

	public void UpdateSourceClips() {
		for (int i = 0, l = _worldSources.Length; i < l; i++) {
			var sc = _worldSources [i];
			// Locked worlds play loopLocked in place of their own loop; position is matched to the
			// shared loop, and clearing playing lets SetWorldScale start the source again.
			sc.source.clip = sc.IsUnlocked() ? sc.clip : loopLocked;
			sc.source.time = loopTime;
			sc.playing = false;
		}
	}

	/// <summary>
	/// Each source's volume is its own world scale times the shared level volume, or zero when
	/// music is off; with stopAll the sources are also stopped.
	/// </summary>
	private void UpdateSourceVolumes(bool stopAll = false) {
		
		var musicScale = AudioController.IsMusicEnabled ? volumeScaleLevels : 0;
		for (int i = 0, l = _worldSources.Length; i < l; i++) {
			var sc = _worldSources [i];
			sc.source.volume = sc.scale * musicScale;
			if ( stopAll ){
				StopSource(sc.source);
			}
		}
	}
	
	public void SetTimbreIndex(int index) {
		// Moves the shared clock so loopTime equals the start of that section now; index 3 puts
		// loopTime at about 3.5 s.
		float time = index * kLoopSectionLength;
		_timeOffset = Time.time - time;
	}

	public void PlayLevelStart() {
		if ( AudioController.IsFXEnabled ){
			AudioController.PlayGUISound(levelStart);
		}
	}

	public void PlayCheers() {
		if ( AudioController.IsFXEnabled ){
			AudioController.PlayGUISound(_cheers);
		}
	}

	public void PlaySwipe() {
		if ( AudioController.IsFXEnabled ){
			AudioController.PlayGUISound(swipe);
		}
	}

	public void PlayOverlay(float delay = 0) {
		if ( AudioController.IsFXEnabled ){
			AudioController.PlayGUISound(overlayIn, delay);
		}
	}

	public void PlayPrompt() {
		if ( AudioController.IsFXEnabled ){
			AudioController.PlayGUISound(prompt);
		}
	}

	public void PlayUnlock(float delay = 0, int trophy=0) {
		if ( AudioController.IsFXEnabled ){
			// 0 plays the normal unlock sound, 1 the blue trophy sound and any other value the
			// gold one; the trophy clips exist only after the matching LoadTrophy call.
			AudioController.PlayGUISound(trophy==0 ? unlock : trophy==1 ? _unlockTrophyLevels : _unlockTrophyStars, delay);
		}
	}

	public void PlayStarAward() {
		if ( AudioController.IsFXEnabled ){
			AudioController.PlayGUISound(starAward);
		}
	}

	public void PlayTrophyOverlay(bool levels) {

		if( _tweenTitle != null ) {
			HOTween.Kill( _tweenTitle );
		}
		
		// Level-select music fades out while the big trophy loop takes over the title source.
		FadeLevelsOut();
		
		_playingTrophyBig = true;
		
		StopSource(_sourceTitle);
		_sourceTitle.pitch = 1;
		_sourceTitle.clip = levels ? _loopTrophy1Big : _loopTrophy2Big ;
		_sourceTitle.time = 0;
		PlaySource(_sourceTitle,0,false);
		
		// Restarts the shared clock together with the overlay clip, which starts at position 0.
		_timeOffset = Time.time;
		
		_tweenTitle = HOTween.To(
		                         this, 0.5f,
		                         new TweenParms()
		                         .Prop( "volumeScaleTitles",0.5f )
		                         .Ease( EaseType.Linear )
		                         );
	}
	
	public void StopTrophyOverlay() {
		
		// Does nothing unless an overlay is playing; the source is stopped only when the fade
		// ends.
		if ( _playingTrophyBig ){
			if( _tweenTitle != null ) {
				HOTween.Kill( _tweenTitle );
			}
			
			_tweenTitle = HOTween.To( 
			                         this, 1f, 
			                         new TweenParms()
			                         .Prop( "volumeScaleTitles",0 )
			                         .Ease(EaseType.Linear)
			                         .OnComplete( HandleTrophyOverlayComplete )
			                         );
			
			// Sets the shared clock to the overlay clip's current position, so sources started
			// later from loopTime line up with it.
			_timeOffset = Time.time - _sourceTitle.time;
			
			FadeLevelsIn(0.1f);
		}
	}
	
	void HandleTrophyOverlayComplete() {
		_playingTrophyBig = false;
		StopSource(_sourceTitle);
	}

	public void PlayLevelComplete(bool fadeIn = false) {
		// A second call while the loop is playing or fading out does not restart it.
		if ( _playingComplete ){
			return;
		}
		_playingComplete = true;

		// Parsed as ((timbreIndex + 1) % 24) / 2 and floored: timbreIndex 5 gives 6 / 2 = 3 and
		// loads "lv_comp4", while 23 wraps to 0 and loads "lv_comp1".
		int timbre = Mathf.FloorToInt( (GameAudio.instance.timbreIndex + 1) % kLoopSections / 2f);

		// Without fadeIn the loop starts at full volume; with it, volume starts at 0 and the tween
		// raises it to 1 over fadeTime.
		volumeScaleComplete = fadeIn ? 0 : 1;

		_loopLevelComplete = (AudioClip) Resources.Load(kCompleteLoops + "lv_comp"+(timbre+1), typeof(AudioClip));
		_sourceComplete.clip = _loopLevelComplete;
		_sourceComplete.time = 0;
		_sourceComplete.volume = fadeIn ? 0 : 1;
		// Passing false makes a music toggle resume this clip from its own start time instead of
		// the shared loop.
		PlaySource(_sourceComplete, 0, false);

		if ( fadeIn ){
			if( _tweenComplete != null ) {
				HOTween.Kill( _tweenComplete );
			}

			_tweenComplete = HOTween.To( 
			                            this, fadeTime, 
			                            new TweenParms()
			                            .Prop( "volumeScaleComplete",1 )
			                            .Ease(EaseType.EaseInQuad)
			                            );
		}
	}

	public void FadeOutLevelComplete() {
		// A fade is started only while the level-complete loop is playing; the clip is stopped and
		// unloaded when the fade ends.
		if ( !_playingComplete ){
			return;
		}

		if( _tweenComplete != null ) {
			HOTween.Kill( _tweenComplete );
		}
		
		_tweenComplete = HOTween.To( 
		                            this, fadeTime, 
		                            new TweenParms()
		                            .Prop( "volumeScaleComplete",0 )
		                            .Ease(EaseType.EaseInQuad)
		                            .OnComplete( HandleCompleteComplete )
		                            );

	}

	void HandleCompleteComplete() {
		_playingComplete = false;
		StopSource(_sourceComplete);

		if ( _loopLevelComplete != null ){
			Resources.UnloadAsset(_loopLevelComplete);
			_loopLevelComplete = null;
		}
	}


	public void FadeTitlesToLevels() {
		// The level volume is forced to zero and applied now, so the level sources start silent
		// before the 1 s fade in.
		volumeScaleLevels = 0;
		UpdateSourceVolumes();
		FadeTitleOut(1f);
		FadeLevelsIn(1f);
	}

	public void FadeLevelsToTitle() {
		FadeLevelsOut(1f);
		FadeTitleIn(1f);
	}

	public void GameInteraction() {
		if ( _playingGame ){
			// Each interaction restarts the 2 s gap and quickly fades the in-game loop out; Update
			// brings it back once the player stops.
			_lastGameInteraction = Time.time;
			FadeGameOutFast();
		}
	}

	public void FadeGameIn(int worldID, float delay = 0) {
		// Returns while the title source is busy with the title or in-game loop.
		if ( _playingTitles ){
			return;
		}

		if ( _loopGame == null ){
			// The clip is loaded once and kept until HandleTitleComplete unloads it, so a later
			// call for another world reuses the first clip.
			_loopGame = (AudioClip) Resources.Load( GetGameClipForWorld(worldID), typeof(AudioClip) );
		}
		_sourceTitle.clip = _loopGame;
		_sourceTitle.pitch = GameAudio.instance.GetPitch();
		// Starts at the shared loop position, at the pitch given by GameAudio.
		_sourceTitle.time = loopTime;
		PlaySource(_sourceTitle,0,false);

		_playingTitles = true;
		_playingGame = true;
		_gameActive = true;
		
		if( _tweenTitle != null ) {
			HOTween.Kill( _tweenTitle );
		}
		
		_tweenTitle = HOTween.To( 
		                         this, fadeTime, 
		                         new TweenParms()
		                         .Prop( "volumeScaleTitles",0.4f )
		                         .Ease(EaseType.EaseInOutQuad)
		                         .Delay(delay)
		                         );
	}


	/// <summary>
	/// A negative time uses fadeTime; unlike the other fades, 0 here gives an instant fade rather
	/// than fadeTime.
	/// </summary>
	public void FadeGameOut(float time = -1) {
		if( _tweenTitle != null ) {
			HOTween.Kill( _tweenTitle );
		}
		
		_playingGame = false;
		_gameActive = false;
		
		_tweenTitle = HOTween.To( 
		                         this, time > -1 ? time : fadeTime, 
		                         new TweenParms()
		                         .Prop( "volumeScaleTitles",0 )
		                         .Ease(EaseType.EaseInQuad)
		                         .OnComplete( HandleTitleComplete )
		                         );
	}

	public void FadeGameInFast() {
		// _gameActive makes the fast fades alternate, so repeated calls from Update or
		// GameInteraction do not restart a running tween.
		if ( _gameActive ){
			return;
		}
		if( _tweenTitle != null ) {
			HOTween.Kill( _tweenTitle );
		}
		
		_gameActive = true;

		_tweenTitle = HOTween.To( 
		                         this, 2, 
		                         new TweenParms()
		                         .Prop( "volumeScaleTitles",0.4f )
		                         .Ease(EaseType.EaseOutQuad)
		                         );
	}

	public void FadeGameOutFast() {
		if ( !_gameActive ){
			return;
		}
		if( _tweenTitle != null ) {
			HOTween.Kill( _tweenTitle );
		}

		_gameActive = false;

		_tweenTitle = HOTween.To( 
		                         this, 0.3f, 
		                         new TweenParms()
		                         .Prop( "volumeScaleTitles",0 )
		                         .Ease(EaseType.EaseInQuad)
		                         );
	}

	public void FadeTitleIn(float time = -1, bool isStart = false, float delay = 0) {
		if ( _playingTitles ){
			return;
		}

		// A source still playing, for example one that is fading out, keeps its clip and only has
		// its fade reversed.
		if ( !_sourceTitle.isPlaying ) {
			if ( isStart ) {
				// The start variant restarts the shared clock at zero, so the clip starts from its
				// beginning.
				_timeOffset = Time.time;
			}
			_loopTitle = (AudioClip) Resources.Load(kMenuLoops + (isStart ? "0 - title start" : "0 - title"), typeof(AudioClip));
			_sourceTitle.clip = _loopTitle;
			_sourceTitle.pitch = 1;
			_sourceTitle.time = loopTime;
			PlaySource(_sourceTitle, delay, true);
		}
	
		_playingTitles = true;
		
		if( _tweenTitle != null ) {
			HOTween.Kill( _tweenTitle );
		}
		
		_tweenTitle = HOTween.To( 
		                         this, time > 0 ? time : fadeTime, 
		                         new TweenParms()
		                         .Prop( "volumeScaleTitles",0.5f )
		                         .Ease(EaseType.Linear)
		                         );
	}

	public void FadeTitleOut(float time = -1) {
		if( _tweenTitle != null ) {
			HOTween.Kill( _tweenTitle );
		}
		
		_tweenTitle = HOTween.To( 
		                         this, time > 0 ? time : fadeTime, 
		                         new TweenParms()
		                         .Prop( "volumeScaleTitles",0 )
		                         .Ease(EaseType.EaseInQuad)
		                         .OnComplete( HandleTitleComplete )
		                         );
	}

	/// <summary>
	/// Runs at the end of a fade to zero: it clears the title and game flags, stops the source and
	/// unloads the title and game clips.
	/// </summary>
	void HandleTitleComplete() {
		_playingTitles = false;
		_playingGame = false;
		StopSource(_sourceTitle);

		if ( _loopGame != null ){
			Resources.UnloadAsset(_loopGame);
			_loopGame = null;
		}
		
		if ( _loopTitle != null ){
			Resources.UnloadAsset(_loopTitle);
			_loopTitle = null;
		}
	}

	public void FadeLevelsIn(float time = -1) {
		if ( _playingLevels ){
			return;
		}
		
		// Setting the flag makes Update apply the level volume each frame while the tween runs.
		_playingLevels = true;

		if( _tweenLevels != null ) {
			HOTween.Kill( _tweenLevels );
		}
		
		_tweenLevels = HOTween.To( 
		                          this, time > 0 ? time : fadeTime, 
		                          new TweenParms()
		                          	.Prop( "volumeScaleLevels", 0.4f )
		                          	.Ease(EaseType.EaseInOutQuad)
		                          );
	}
	
	public void FadeLevelsOut(float time = -1) {
		if ( !_playingLevels ){
			return;
		}

		if( _tweenLevels != null ) {
			HOTween.Kill( _tweenLevels );
		}
		
		_tweenLevels = HOTween.To( 
		                          this, time > 0 ? time : fadeTime, 
		                          new TweenParms()
		                          .Prop( "volumeScaleLevels", 0 )
		                          .Ease(EaseType.EaseInQuad)
		                          .OnComplete( HandleMenuComplete )
		                          );
	}

	/// <summary>
	/// Stops level-select and title music at once without fading, kills their tweens and cancels
	/// any FadeLevelsIn scheduled with Invoke.
	/// </summary>
	public void StopLevels() {
		_playingLevels = false;
		volumeScaleLevels = 0;
		
		if( _tweenLevels != null ) {
			HOTween.Kill( _tweenLevels );
		}
		HandleMenuComplete();

		if( _tweenTitle != null ) {
			HOTween.Kill( _tweenTitle );
		}
		HandleTitleComplete();

		CancelInvoke("FadeLevelsIn");
		UpdateSourceVolumes();
	}

	void HandleMenuComplete() {
		_playingLevels = false;
		UpdateSourceVolumes();
	}

	public void SetWorldScale(int index, float scale) {
		// Indexes past the end are ignored; index matches the _worldSources layout from Awake.
		if ( index >= _worldSources.Length ){
			return;
		}
		var source = _worldSources[index];
		var audioSource = source.source;
		source.scale = scale;
		// The playing flag makes the source start only when the scale goes above zero and stop
		// only when it drops to zero or below, starting in step with loopTime.
		if ( source.playing && scale <= 0 ) {
			StopSource(audioSource);
			source.playing = false;
		} else if ( !source.playing && scale > 0 ) {
			audioSource.time = loopTime;
			PlaySource(audioSource, 0, true);
			source.playing = true;
		}
	}

	private AudioClip GetClipForWorld(int worldID){
		switch( worldID ){
		// Worlds 0 and 1 share the telegraph loop; unknown ids fall back to the telephone loop.
		case 0: return loopTelegraph;
		case 1: return loopTelegraph;
		case 2: return loopTelephone;
		case 3: return loopComputer;
		case 4: return loopBroadcast;
		case 5: return loopSatellite;
		case 6: return loopCellular;
		case 7: return loopAdvanced;
		default: return loopTelephone;
		}
	}

	private string GetGameClipForWorld(int worldID){
		switch( worldID ){
		case 0: return kGameLoops+"BGloop-telegraph";
		case 1: return kGameLoops+"BGloop-telegraph";
		case 2: return kGameLoops+"BGloop-phone";
		case 3: return kGameLoops+"BGloop-computer";
		case 4: return kGameLoops+"BGloop-broadcast";
		case 5: return kGameLoops+"BGloop-satellite";
		case 6: return kGameLoops+"BGloop-cellular";
		case 7: return kGameLoops+"BGloop-advanced";
		// Unknown world ids fall back to the telegraph game loop.
		default: return kGameLoops+"BGloop-telegraph";
		}
	}

	private void PlaySource(AudioSource source, float delay = 0, bool useLoopTime = true) {
		// With music off the source is not played but is still registered, so
		// HandleEventMusicToggled starts it when music is turned on.
		if ( AudioController.IsMusicEnabled ) {
			if ( delay > 0 ) {
				source.PlayDelayed(delay);
			} else {
				source.Play ();
			}
		}
		if ( !_playing.ContainsKey(source) ) {
			// startTime is when clip position 0 would have played: Time.time 100, delay 0 and
			// source.time 3 give 97. A source that is already registered keeps its earlier entry.
			_playing.Add(source, new SourceCache(source,Time.time + delay - source.time,useLoopTime));
		}
	}

	private void StopSource(AudioSource source) {
		source.Stop ();
		if ( _playing.ContainsKey(source) ) {
			_playing.Remove(source);
		}
	}
	
	private void HandleEventMusicToggled()
	{
		if ( AudioController.IsMusicEnabled ){
			foreach ( var sc in _playing.Values ) {
				if ( sc.source.clip != null ){
					// Loop-synced sources jump to loopTime; others use elapsed time modulo clip
					// length, so startTime 97 at Time.time 110 with a 28 s clip gives 13 s.
					sc.source.time = sc.useLoopTime ? loopTime : (Time.time-sc.startTime) % sc.source.clip.length;
					sc.source.Play();
				}
			}
		} else {
			// Sources are only stopped and stay registered, so the next toggle can restart them.
			foreach ( var sc in _playing.Values ) {
				sc.source.Stop();
			}
		}
	}

	/// <summary>
	/// Restart data for one source in _playing.
	/// </summary>
	class SourceCache {
		public AudioSource source;
		public float startTime;
		public bool useLoopTime;
		public SourceCache(AudioSource source, float startTime, bool useLoopTime) {
			this.source = source;
			this.startTime = startTime;
			this.useLoopTime = useLoopTime;
		}
	}
	
	/// <summary>
	/// Level-select entry for one world or trophy loop: its own volume scale, its unlocked clip and
	/// whether SetWorldScale has started it.
	/// </summary>
	class SourceScale {
		public float scale;
		public AudioSource source;
		public AudioClip clip;
		public bool playing;
		public bool IsTrophyLevels;
		public WorldVO world;
		public SourceScale(AudioSource source, AudioClip clip, WorldVO world, bool IsTrophyLevels) {
			this.clip = clip;
			this.source = source;
			scale = 1;
			this.world = world;
			playing = false;
			this.IsTrophyLevels = IsTrophyLevels;
		}
		public bool IsUnlocked() {
			if ( world != null ) {
				// A world entry checks the player's unlock; entries without a world check a trophy
				// instead.
				return PlayerController.IsWorldUnlocked(world);
			}
			if ( IsTrophyLevels ) {
				return AchievementController.HasTrophyNetworks;
			}
			return AchievementController.HasTrophyStars;
		}
	}
}
