/*
 * Animated tooltip: on Start it fills its text from CopyController using copyID. Show and Hide
 * then run matching 0.3 second HOTween fades and scales on the outline, fill and text children
 * cached in Awake. Show grows everything in from 1.1 times scale and zero alpha. Hide reverses
 * this, and when the outline tween completes it deactivates the whole object, so the object must
 * be enabled again before Show is called.
 */
using UnityEngine;

public class ComponentTooltip : MonoBehaviour 
{
	tk2dSlicedSprite _spriteFill;
	tk2dSlicedSprite _spriteOutline;
	tk2dTextMesh _textTooltip;

	public string copyID = string.Empty;

	protected void Awake()
	{
		// The child names must match exactly: for a missing child FindChild returns null and the
		// GetComponent call throws.
		_spriteOutline = transform.FindChild("SpriteOutline").GetComponent<tk2dSlicedSprite>();
		_spriteFill = transform.FindChild("SpriteFill").GetComponent<tk2dSlicedSprite>();
		_textTooltip = transform.FindChild("TextTooltip").GetComponent<tk2dTextMesh>();
	}

	protected void Start()
	{
		// tk2d text meshes only rebuild their geometry on Commit, which is also why the text
		// colour tweens below call Commit on every update.
		_textTooltip.text = CopyController.GetCopy(copyID);
		_textTooltip.Commit();
	}

	public void Show()
	{
		// The fill takes its colour from the scene's BackgroundRenderer on every Show, so it
		// follows the current background; this throws if no BackgroundRenderer exists.
		_spriteFill.color = FindObjectOfType<BackgroundRenderer>().color1;

		// Killing the tweens on all three targets first stops a Hide that is still running from
		// completing later and deactivating the object in the middle of Show.
		Holoville.HOTween.HOTween.Kill(_spriteFill);
		Holoville.HOTween.HOTween.Kill(_spriteOutline);
		Holoville.HOTween.HOTween.Kill(_textTooltip);
		
		// The current colours are captured as tween targets before the start state below
		// overwrites them with faded versions.
		Color targetOutlineColor = _spriteOutline.color;
		Color targetTextColor = _textTooltip.color;
		
		// Set start state
		_spriteOutline.color = _spriteOutline.color.SetAlpha(0);
		_spriteOutline.scale = new Vector3(1.1f, 1.1f, 1.1f);

		_spriteFill.scale = new Vector3(1.1f, 1.1f, 1.1f);

		_textTooltip.color = targetTextColor.SetAlpha(0);
		
		_spriteFill.color = _spriteFill.color.SetAlpha(0);
		
		// Execute tweens
		Holoville.HOTween.HOTween.To(_spriteOutline,
			0.3f,
			new Holoville.HOTween.TweenParms()
				.Prop("color", targetOutlineColor)
				.Prop("scale", Vector3.one)
				.Ease(Holoville.HOTween.EaseType.EaseOutQuad));

		Holoville.HOTween.HOTween.To(_spriteFill,
			0.3f,
			new Holoville.HOTween.TweenParms()
				.Prop("scale", Vector3.one)
				.Ease(Holoville.HOTween.EaseType.EaseOutQuad));

		// The fill colour gets its own tween on the same target, fading from the zero-alpha start
		// to full opacity while the scale tween above runs.
		Holoville.HOTween.HOTween.To(_spriteFill,
			0.3f,
			new Holoville.HOTween.TweenParms()
				.Prop("color", _spriteFill.color.SetAlpha(1))
				.Ease(Holoville.HOTween.EaseType.EaseOutQuad));

		Holoville.HOTween.HOTween.To(_textTooltip,
			0.3f,
			new Holoville.HOTween.TweenParms()
				.Prop("color", targetTextColor)
				.Ease(Holoville.HOTween.EaseType.EaseOutQuad)
				.OnUpdate(_textTooltip.Commit));
	}

	public void Hide()
	{
		Holoville.HOTween.HOTween.Kill(_spriteFill);
		Holoville.HOTween.HOTween.Kill(_spriteOutline);
		Holoville.HOTween.HOTween.Kill(_textTooltip);
		
		Color startOutlineColor = _spriteOutline.color;
		Vector3 startScale = new Vector3(1.1f, 1.1f, 1.1f);
		
		// Only this outline tween carries OnComplete; all four tweens share the 0.3 second
		// duration, so the object is deactivated once every part has finished fading.
		Holoville.HOTween.HOTween.To(_spriteOutline,
			0.3f,
			new Holoville.HOTween.TweenParms()
				.Prop("color", startOutlineColor.SetAlpha(0))
				.Prop("scale", startScale)
				.Ease(Holoville.HOTween.EaseType.EaseInQuad)
				.OnComplete(HandleHideComplete));

		Holoville.HOTween.HOTween.To(_spriteFill,
			0.3f,
			new Holoville.HOTween.TweenParms()
				.Prop("scale", startScale)
				.Ease(Holoville.HOTween.EaseType.EaseInQuad));

		Holoville.HOTween.HOTween.To(_spriteFill,
			0.3f,
			new Holoville.HOTween.TweenParms()
				.Prop("color", _spriteFill.color.SetAlpha(0))
				.Ease(Holoville.HOTween.EaseType.EaseInQuad));
		
		Holoville.HOTween.HOTween.To(_textTooltip,
		                             0.3f,
		                             new Holoville.HOTween.TweenParms()
		                             .Prop("color", _textTooltip.color.SetAlpha(0))
		                             .Ease(Holoville.HOTween.EaseType.EaseInQuad)
		                             .OnUpdate(_textTooltip.Commit));
	}

	private void HandleHideComplete()
	{
		gameObject.SetActive(false);
	}
	
}
