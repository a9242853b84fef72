/*
 * Shows a flat, single-sprite level button inside a level set. To animate, it spawns a full
 * ComponentLevelButton prefab in its place and hides its own sprite and number while that copy
 * plays. It then restores them and destroys the copy. Setup picks one sprite that encodes world,
 * star count and progress, enables the tk2dButton for unlocked, available levels, and links this
 * button to the buttons of earlier levels. Setup or SetupAsShape must run before the Play methods,
 * since Init caches the child objects they use.
 */
using UnityEngine;
using Holoville.HOTween;

public class ComponentLevelButtonFlat : MonoBehaviour
{
	private tk2dTextMesh _textNumber;
	private tk2dSprite _spriteFill;
	private Color _worldColor;
	/// <summary>
	/// Holds the temporary copy until HandleScaleDown or HandleUnlock destroys it.
	/// </summary>
	private ComponentLevelButton _realButton;

	//--------------------------------------
	// GETTERS / SETTERS
	//--------------------------------------

	public LevelVO level { get; private set; }

	public WorldVO world { get; private set; }

	public bool IsShape { get; private set; }

	public tk2dButton button { get; private set; }

	public Color32 connectionColor { get; set; }

	//--------------------------------------
	// PUBLIC API
	//--------------------------------------

	public void Setup(LevelVO level, Color color, bool unlocked, bool available, ComponentLevelSet set, bool IsLevelUnlocked, bool IsLevelComplete)
	{
		Init();


		IsShape = false;

		_worldColor = color;
		unlocked = PlayerController.IsCheatAllUnlocked ? true : unlocked;

		this.level = level;
		this.world = DataController.GetWorldForID(level.worldID);
		this.connectionColor = UtilsColor.SetBrightness( _worldColor, (unlocked) ? 1.0f : 0.5f);

		// Clicks depend on IsLevelUnlocked and available, so the unlocked cheat changes only
		// colour and sprite.
		button.enabled = (IsLevelUnlocked && available);
		
		_textNumber.text = level.name;
		_textNumber.color = UtilsColor.SetBrightness( _worldColor, (unlocked) ? 1.0f : 0.5f);
		_textNumber.Commit();

		// For example, 2 objectives with 1 done and the level complete gives target 3 and earned
		// 2, so the sprite is LvlBtn_<name>_3_2.
		int progress = PlayerController.GetObjectiveCompleteCount(level);
		if (IsLevelComplete)
			progress++;

		_spriteFill.SetSprite(GetSprite(world.id, level.objectives.Length + 1, progress, !unlocked));

		// HandleUnlock passes a null set, so rebuilding the button does not add its connections
		// again.
		if (set != null)
		{
			var list = level.GetPrevLevels();
			for (int i = 0, max = list.Count; i < max; i++)
			{
				LevelVO prevLevel = DataController.GetLevelForID(list[i]);
				ComponentLevelButtonFlat other = set.GetButtonForLevel(prevLevel);
				if (other != null)
				{
					set.AddConnection(other.transform, this);
				}
			}
		}
	}

	/// <summary>
	/// Returns true when the world is unlocked but its first level has not been played.
	/// </summary>
	public bool SetupAsShape(WorldVO world)
	{
		Init();

		IsShape = true;
		this.world = world;
		_worldColor = world.buttonColor;

		_textNumber.gameObject.SetActive(false);
		// A target of 0 selects the _i_ sprite, locked until the world's first level has been
		// played.
		_spriteFill.SetSprite(GetSprite(this.world.id, 0, 0, !PlayerController.IsLevelPlayed(DataController.GetLevelForID(world.levels[0]))));

        if (!PlayerController.IsLevelPlayed(DataController.GetLevelForID(world.levels[0])) && PlayerController.IsWorldUnlocked(world))
        {
            return true;
        }

        return false;
	}

	public void PlayParticles(ParticleSystem particles, float delay, bool timbre = true)
	{
		Rect worldRect = UtilsCamera.GetCameraWorldRect(Camera.main);

		particles.transform.position = transform.position;
		particles.Play();

		// Timbre
		float extents = worldRect.width * 0.5f;
		float x = transform.position.x;
		// For example, a 20-wide view gives extents 10. At x=3 the diff is 1; at x=12 it is
		// 1-(12-5)/10=0.3; at |x|≥15 it is 0 or less, so no pulse plays.
		float diff = 1.0f - Mathf.Max(Mathf.Abs(x) - extents * 0.5f, 0.0f) / extents;
		if (diff > 0.0f && timbre)
		{
			GameAudio.instance.SetTimbreIndex(MenuAudio.loopIndex);
			GameAudio.instance.PlayPulse();
		}
	}

	public void PlayScaleUp()
	{
		// This copy is not stored in _realButton or destroyed here.
		ComponentLevelButton button = CreateRealButton();

		button.PlayScaleUp();
		_spriteFill.gameObject.SetActive(false);
		_textNumber.gameObject.SetActive(false);
	}

	public void PlayScaleDown()
	{
		_realButton = CreateRealButton();

		_realButton.PlayScaleDown();
		_spriteFill.gameObject.SetActive(false);
		_textNumber.gameObject.SetActive(false);

		// Fires at 0.31 s, just after the 0.3 s fades end.
		Invoke("HandleScaleDown", 0.31f);
	}

	private void HandleScaleDown()
	{
		_spriteFill.gameObject.SetActive(true);
		_textNumber.gameObject.SetActive(true);

		Destroy(_realButton.gameObject);
	}

	public void PlayUnlock()
	{
		connectionColor = UtilsColor.SetBrightness( _worldColor, 0.5f);

		// The connection colour eases from half to full brightness, alongside the copy made with
		// unlocked false so it also starts dimmed.
		HOTween.To(this, 0.3f, new TweenParms().Prop("connectionColor", (Color32)_worldColor).Ease(EaseType.EaseOutQuad));
		_spriteFill.gameObject.SetActive(false);
		_textNumber.gameObject.SetActive(false);

		_realButton = CreateRealButton(false);

		_realButton.PlayUnlock();

		Invoke("HandleUnlock", 0.31f);
	}

	private void HandleUnlock()
	{
		_spriteFill.gameObject.SetActive(true);
		_textNumber.gameObject.SetActive(true);
		
		if (IsShape)
		{
			SetupAsShape(world);
		}
		else
		{
			// Rebuilds as unlocked and available, with level complete false and no set.
			Setup(level, world.buttonColor, true, true, null, true, false);
		}
		
		Destroy(_realButton.gameObject);
	}

	private ComponentLevelButton CreateRealButton(bool unlocked = true)
	{
		ComponentLevelButton button = UtilsGeneric.InstantiateResource<ComponentLevelButton>("Prefabs/View/Components/PrefabLevelButton");
		button.transform.parent = transform.parent;
		// Sits under the same parent, offset by -3 in z from this button.
		button.transform.localPosition = transform.localPosition + new Vector3(0.0f, 0.0f, -3.0f);
		// Uses the same layer, so it renders with the same layer settings as this button.
		UtilsGeneric.SetLayer(button.transform, gameObject.layer);
		
		if (IsShape)
		{
			button.SetupAsShape(world);
		}
		else
		{
			button.Setup(level, world.buttonColor, unlocked, unlocked);
		}
		
		return button;
	}
	//--------------------------------------
	// PRIVATE
	//--------------------------------------

	private void Init()
	{
		this._textNumber = transform.FindChild("TextNumber").GetComponent<tk2dTextMesh>();
		this._spriteFill = transform.FindChild("Sprite").GetComponent<tk2dSprite>();
		this.button = GetComponent<tk2dButton>();
	}

	private string GetSprite(int worldID, int starsTarget, int starsEarned, bool locked)
	{
		string name = string.Empty;

		// Worlds 0 and 1 share the Telegraph sprites.
		switch (worldID)
		{
			case 0:
				name = "Telegraph";
				break;

			case 1:
				name = "Telegraph";
				break;

			case 2:
				name = "Telephone";
				break;
				
			case 3:
				name = "Computer";
				break;
				
			case 4:
				name = "Broadcast";
				break;
				
			case 5:
				name = "Satellite";
				break;
				
			case 6:
				name = "Cellular";
				break;

			case 7:
				name = "Advanced";
				break;
		}

		// Sprite names take one of three forms: LvlBtn_<name>_i_0/1 for shapes, _<target>_locked
		// for locked levels, and _<target>_<earned> otherwise.
		if (starsTarget == 0)
			return "LvlBtn_" + name + "_i_" + (locked ? "0" : "1");
		else if ( locked )
			return "LvlBtn_" + name + "_" + starsTarget + "_locked";
		else
			return "LvlBtn_" + name + "_" + starsTarget + "_" + starsEarned;
	}
}
