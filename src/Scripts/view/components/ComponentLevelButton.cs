/*
 * Sets up and animates one full level button: its number text, border, fill, ring and star icons.
 * Setup or SetupAsShape must run before any other member, because both call Create, which finds
 * and caches the child objects everything else uses. Setup colours the button by unlock state and
 * lights one star per goal met. SetupAsShape hides the stars and number and shows the ring
 * instead. The dimensions setter resizes border and fill together, so tweening that property grows
 * the whole button.
 */
using UnityEngine;
using System;
using Holoville.HOTween;

[ExecuteInEditMode]
[Serializable]
public class ComponentLevelButton : MonoBehaviour
{
	public const float kSize = 25.0f;

	public LevelVO level;
	public WorldVO world;
	public bool editorMode;
	/// <summary>
	/// Setup rebuilds this from the chosen star group, and the Play methods skip their star loops
	/// when it is null.
	/// </summary>
	[SerializeField] private tk2dSprite[] _stars;

	private tk2dTextMesh _textNumber;
	private tk2dTextMesh _textInfo;
	private tk2dSlicedSprite _spriteBorder;
	private tk2dSprite _spriteRing;
	private tk2dSlicedSprite _spriteComplete;
	private Transform _containerStars;
	private Color _worldColor;
	/// <summary>
	/// Backing value for dimensions; PlayScaleUp reloads it from the border's real width before
	/// tweening.
	/// </summary>
	private float _dimensions;

	//--------------------------------------
	// GETTERS / SETTERS
	//--------------------------------------

	public bool IsShape { get; private set; }

	public Color32 connectionColor { get; set; }

	public float dimensions
	{
		get { return _dimensions; }
		// Needs Create to have run first, since it writes straight to the cached border and fill
		// sprites.
		set
		{
			_dimensions = value;
			_spriteBorder.dimensions = new Vector2(_dimensions, _dimensions);
			_spriteComplete.dimensions = new Vector2(_dimensions, _dimensions);
		}
	}

	public tk2dSlicedSprite spriteBorder { get { return _spriteBorder; } }

	//--------------------------------------
	// PUBLIC
	//--------------------------------------

	public void Setup(LevelVO level, Color color, bool unlocked, bool available)
	{
		// The cheat flag only forces the unlocked colour; nothing else here depends on unlocked.
		unlocked = PlayerController.IsCheatAllUnlocked ? true : unlocked;

		this.level = level;
		this.world = DataController.GetWorldForID(level.worldID);
		Create();
		_worldColor = color;
		// Locked buttons use the world colour at brightness 0.4, and unlocked ones use it at full
		// brightness.
		connectionColor = UtilsColor.SetBrightness( _worldColor, (unlocked) ? 1.0f : 0.4f);

		_textNumber.text = level.name;
		_textNumber.color = connectionColor;
		_textNumber.Commit();

		_spriteRing.gameObject.SetActive(false);

		_spriteBorder.color = connectionColor;

		Transform stars1 = _containerStars.FindChild("1Star");
		Transform stars2 = _containerStars.FindChild("2Star");
		Transform stars3 = _containerStars.FindChild("3Star");

		// The objective count picks the star group: 2 objectives gives 3Star, 1 gives 2Star, and
		// any other count gives 1Star. That is one star for the level plus one per objective.
		Transform initialStars = level.objectives.Length == 2 ? stars3 : level.objectives.Length == 1 ? stars2 : stars1;

		// Only the chosen group stays visible.
		stars1.gameObject.SetActive(stars1 == initialStars);
		stars2.gameObject.SetActive(stars2 == initialStars);
		stars3.gameObject.SetActive(stars3 == initialStars);

		int i = 0;
		int max = initialStars.childCount;

		_stars = new tk2dSprite[max];

		for (; i < max; i++)
		{
			// Every child of the group must be named Star1 to StarN, because childCount sets the
			// array size.
			tk2dSprite starSprite = initialStars.FindChild("Star"+(i+1)).GetComponent<tk2dSprite>();
			_stars[i] = starSprite;
			_stars[i].SetSprite("IconStarEmpty");
			_stars[i].color = connectionColor;
		}

		if ( !editorMode  && !IsShape )
		{
			if (level == null)
				return;

			bool complete = true;
			int index = 0;
			int length = _stars.Length;

			for (i = 0; i < length; i++)
			{
				// Star 0 tracks completion of the level, and star i>0 tracks objectives[i-1]. For
				// example, with the level complete, objective 0 open and objective 1 done, the lit
				// stars are packed to the front through index: stars[0] and stars[1] light up, and
				// complete ends false.
				bool completed = (i == 0 && PlayerController.IsLevelComplete(level)) || (i > 0 && PlayerController.IsObjectiveComplete(level.objectives[i - 1]));
				if (completed)
				{
					_stars[index].SetSprite("IconStar");
					_stars[index].color = Color.white;
					index++;
				}
				complete &= completed;
			}

			// The fill shows only when every star is earned. It takes the world colour but keeps
			// its own current alpha.
			_spriteComplete.gameObject.SetActive(complete);
			_spriteComplete.color = UtilsColor.SetAlpha(_worldColor, _spriteComplete.color.a);
		}
	}

	public void SetupAsShape(WorldVO world)
	{
		// world must be set before Create, which reads world.buttonColor.
		this.world = world;
		_worldColor = world.buttonColor;
		IsShape = true;

		Create();

		_containerStars.gameObject.SetActive(false);
		_textNumber.gameObject.SetActive(false);
		_spriteRing.gameObject.SetActive(true);
		// The fill shows once the world's first level has been played.
		_spriteComplete.gameObject.SetActive(PlayerController.IsLevelPlayed(DataController.GetLevelForID(world.levels[0])));
		_spriteComplete.color = UtilsColor.SetAlpha(_worldColor, _spriteComplete.color.a);

		// _textInfo is only set here, so PlayScaleUp and PlayScaleDown use it to tell a shape
		// button from a level button.
		_textInfo = _spriteRing.transform.FindChild("TextInfo").GetComponent<tk2dTextMesh>();
		_textInfo.color = _worldColor;
		_textInfo.Commit();
	}

	//--------------------------------------
	// PRIVATE
	//--------------------------------------

	private void Create()
	{
		_textNumber = transform.FindChild("TextNumber").GetComponent<tk2dTextMesh>();
		_spriteRing = transform.FindChild("SpriteRing").GetComponent<tk2dSprite>();
		_spriteRing.color = world.buttonColor;
		_spriteBorder = transform.FindChild("SpriteBorder").GetComponent<tk2dSlicedSprite>();
		_spriteBorder.color = world.buttonColor;
		_spriteComplete = transform.FindChild("SpriteFill").GetComponent<tk2dSlicedSprite>();
		_containerStars = transform.FindChild("ContainerStars");
	}

	//--------------------------------------
	// PLAY
	//--------------------------------------

	public void PlayScaleUp()
	{
		// Text meshes are committed on each update so the changing colour is actually redrawn.
		if (_textInfo == null)
			HOTween.To(_textNumber, 0.3f, new TweenParms().Prop("color", UtilsColor.SetAlpha(_textNumber.color, 0.0f)).Ease(EaseType.EaseInQuad).OnUpdate(_textNumber.Commit));
		else
			HOTween.To(_textInfo, 0.3f, new TweenParms().Prop("color", UtilsColor.SetAlpha(_textInfo.color, 0.0f)).Ease(EaseType.EaseInQuad).OnUpdate(_textInfo.Commit));
		HOTween.To(_spriteRing, 0.3f, new TweenParms().Prop("color", UtilsColor.SetAlpha(_spriteRing.color, 0.0f)).Ease(EaseType.EaseInQuad));
		// The fill fades toward the ring's colour at zero alpha, not toward its own colour.
		HOTween.To(_spriteComplete, 0.3f, new TweenParms().Prop("color", UtilsColor.SetAlpha(_spriteRing.color, 0.0f)).Ease(EaseType.EaseInQuad));

		if (_stars != null)
		{
			for (int i = 0, max = _stars.Length; i < max; i++)
			{
				tk2dSprite sprite = _stars[i];
                HOTween.To(sprite, 0.3f, new TweenParms().Prop("color", UtilsColor.SetAlpha(sprite.color, 0.0f)).Ease(EaseType.EaseInQuad));
			}
		}

		_dimensions = _spriteBorder.dimensions.x;
		// The target is 1.15 times the screen width divided by ApplicationController.scale. For
		// example, 1024 px at scale 2 gives 588.8. It takes 0.6 s, twice as long as the fades.
		float size = (Camera.main.pixelWidth / ApplicationController.scale) * 1.15f;
		HOTween.To(this, 0.6f, new TweenParms().Prop("dimensions", size).Ease(EaseType.EaseInQuad));
	}

	public void PlayScaleDown()
	{
		// From tweens start fully transparent and ease back to the current colours, reversing the
		// scale-up fades. The size is not tweened here.
		if (_textInfo == null)
			HOTween.From(_textNumber, 0.3f, new TweenParms().Prop("color", UtilsColor.SetAlpha(_textNumber.color, 0.0f)).Ease(EaseType.EaseOutQuad).OnUpdate(_textNumber.Commit));
		else
			HOTween.From(_textInfo, 0.3f, new TweenParms().Prop("color", UtilsColor.SetAlpha(_textInfo.color, 0.0f)).Ease(EaseType.EaseOutQuad).OnUpdate(_textInfo.Commit));
		HOTween.From(_spriteRing, 0.3f, new TweenParms().Prop("color", UtilsColor.SetAlpha(_spriteRing.color, 0.0f)).Ease(EaseType.EaseOutQuad));
		HOTween.From(_spriteComplete, 0.3f, new TweenParms().Prop("color", UtilsColor.SetAlpha(_spriteRing.color, 0.0f)).Ease(EaseType.EaseOutQuad));

		if (_stars != null)
		{
			for (int i = 0, max = _stars.Length; i < max; i++)
			{
				tk2dSprite sprite = _stars[i];
				HOTween.From(sprite, 0.3f, new TweenParms().Prop("color", UtilsColor.SetAlpha(sprite.color, 0.0f)).Ease(EaseType.EaseOutQuad));
			}
		}
	}

	public void PlayUnlock()
	{
		// Number and border start at half brightness and ease up to the full world colour over 0.3
		// s.
		_textNumber.color = UtilsColor.SetBrightness(_worldColor, 0.5f);
		_spriteBorder.color = UtilsColor.SetBrightness(_worldColor, 0.5f);

		HOTween.To(_textNumber, 0.3f, new TweenParms().Prop("color", _worldColor).Ease(EaseType.EaseOutQuad).OnUpdate(_textNumber.Commit));
		HOTween.To(_spriteBorder, 0.3f, new TweenParms().Prop("color", _worldColor).Ease(EaseType.EaseOutQuad));

		if (_stars != null)
		{
			for (int i = 0, max = _stars.Length; i < max; i++)
			{
			    // Uses the same star rule as Setup, but unpacked: earned stars end white and
			    // others end in the world colour, each starting at half its target brightness.
			    bool completed = (i == 0 && PlayerController.IsLevelComplete(level)) || (i > 0 && PlayerController.IsObjectiveComplete(level.objectives[i - 1]));
			    Color color = (completed) ? Color.white : _worldColor;

                tk2dSprite sprite = _stars[i];
				sprite.color = UtilsColor.SetBrightness(color, 0.5f);
                HOTween.To(sprite, 0.3f, new TweenParms().Prop("color", color).Ease(EaseType.EaseOutQuad));
			}
		}
	}
}
