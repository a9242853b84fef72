using UnityEngine;

/// An alpha that an Animation drives, copied onto the sprite or the text of its object.
public class tk2dAlphaAnimation : MonoBehaviour
{
	public float alpha = 1f;

	protected void LateUpdate ()
	{
		tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
		if (sprite != null) {
			sprite.color = sprite.color.SetAlpha(alpha);
			return;
		}

		tk2dTextMesh text = GetComponent<tk2dTextMesh>();
		text.color = text.color.SetAlpha(alpha);
		text.Commit();
	}
}
