using UnityEngine;

/// A page of the Help overlay: its title, text and picture; hidden when it has no page.
public class ComponentHelpPage : MonoBehaviour
{
	private tk2dTextMesh _textTitle;
	private tk2dTextMesh _textBody;
	private tk2dSprite _spriteImage;

	public void Setup (HelpVO page)
	{
		if (_textTitle == null) {
			_textTitle = transform.FindChild("TextTitle").GetComponent<tk2dTextMesh>();
			_textBody = transform.FindChild("TextBody").GetComponent<tk2dTextMesh>();
			_spriteImage = transform.FindChild("SpriteImage").GetComponent<tk2dSprite>();
		}

		gameObject.SetActive(page != null);
		if (page != null) {
			_textTitle.text = page.title;
			_textTitle.Commit();
			_textBody.text = page.text;
			_textBody.Commit();
			_spriteImage.SetSprite(page.image);
		}
	}
}
