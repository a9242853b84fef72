/*
 * Shows a Shard's progress toward its information target as a square mask that shrinks as
 * information arrives. Awake caches the child parts and subscribes to the shard's setup event.
 * That handler colours the parts by receiver group and writes the target number. Only then does it
 * subscribe to the engine's level-complete event, which tweens the parts to the completion colour.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

[RequireComponent(typeof(Shard))]
public class ShardDisplay : AbstractElementDisplay {
	// Components
	private tk2dSprite _spriteOutline;
	private tk2dSprite _spriteFill2;

	private tk2dSprite _spriteShard;
	
	private tk2dTextMesh _textTarget;
	private tk2dTextMesh _textTarget2;

	private tk2dUIMask _maskFill;

	// Objects
	private Shard _shard;


	protected void Awake() {
		_spriteOutline = transform.FindChild("SpriteOutline").GetComponent<tk2dSprite>();
		_spriteFill2 = transform.FindChild("SpriteFill2").GetComponent<tk2dSprite>();
		_spriteShard = transform.FindChild("SpriteShard").GetComponent<tk2dSprite>();
		_textTarget = transform.FindChild("TextTarget").GetComponent<tk2dTextMesh>();
		_textTarget2 = transform.FindChild("TextTarget2").GetComponent<tk2dTextMesh>();
		_maskFill = transform.FindChild("MaskFill").GetComponent<tk2dUIMask>();

		// The mask starts as the full 80x80 square, the size UpdateDisplay gives for zero
		// progress, and Build applies that size.
		_maskFill.size = new Vector2(80f, 80f);
		_maskFill.Build();

		_shard = GetComponent<Shard>();
		_shard.EventSetup += HandleEventSetup;
	}

	protected void OnDestroy() {
		_shard.EventSetup -= HandleEventSetup;
		// This handler was added in HandleEventSetup, so it is removed here along with the setup
		// handler.
		_shard.engine.EventLevelComplete -= HandleEventLevelComplete;
	}

	// Display
	public override void UpdateDisplay(Hashtable props, bool prewarm) {
		int ir = (int)props["informationReceived"];
		float norm = ((float)ir / (float)_shard.informationTarget);
		// The delay applies only when the mask shrinks: 3 received of a target of 4 gives norm
		// 0.75 and a height of 20, so a mask at 80 waits 0.3s first.
		float delay = ((80f * (1f - norm)) < _maskFill.size.y) ? 0.3f : 0f;

		// Any running tween on the mask is stopped so that the new tween does not compete with it
		// over size.
		HOTween.Kill(_maskFill);
		// OnUpdate rebuilds the mask each frame so the tweened size shows.
		HOTween.To(_maskFill, 0.5f, new TweenParms()
		           .Prop("size", new Vector2(80f, 80f * (1f - norm)))
		           .Ease(EaseType.EaseOutQuad)
		           .Delay(delay)
		           .OnUpdate(_maskFill.Build)
		           );
	}

	public override void UpdatePosition(bool resized = false) {
		// In theory this guy won't ever move... bleh just override it doesn't even do anything :/
	}

	// Shard
	// ===================================================================
	private void HandleEventSetup(AbstractElement sender) {
		_spriteOutline.color = GameDefs.GetColorForGroup(_shard.receiverGroup, 1f);
		_spriteFill2.color = GameDefs.GetColorForGroup(_shard.receiverGroup, 1f);
		_textTarget.color = GameDefs.GetColorForGroup(_shard.receiverGroup, 1f);
		_textTarget.text = _shard.informationTarget.ToString();
		_textTarget2.text = _shard.informationTarget.ToString();

		// Commit applies the text and colour changes to the meshes.
		_textTarget.Commit();
		_textTarget2.Commit();

		_shard.engine.EventLevelComplete += HandleEventLevelComplete;
	}
	
	private void HandleEventLevelComplete(GameEngine sender, Signal signal) {
		HOTween.To(_spriteOutline, 0.25f, new TweenParms().Ease(EaseType.EaseOutQuad).Prop("color", GameDefs.kColorComplete));
		HOTween.To(_spriteFill2, 0.25f, new TweenParms().Ease(EaseType.EaseOutQuad).Prop("color", GameDefs.kColorComplete));
		HOTween.To(_spriteShard, 0.25f, new TweenParms().Ease(EaseType.EaseOutQuad).Prop("color", GameDefs.kColorComplete));

		// The text mesh is committed on every tween update so its colour change shows.
		HOTween.To(_textTarget, 0.25f, new TweenParms().Ease(EaseType.EaseOutQuad).Prop("color", GameDefs.kColorComplete).OnUpdate(_textTarget.Commit));
	}
}
