/*
 * Converts escaped \r and \n sequences into real control characters before committing text to the
 * attached text mesh.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(tk2dTextMesh))]
public class FormattedTextMesh : MonoBehaviour 
{
	public tk2dTextMesh textMesh { get; private set; }

	protected void Awake()
	{
		textMesh = GetComponent<tk2dTextMesh>();
	}

	public void SetText(string text)
	{
		// Lets SetText work when called before Awake has cached the component.
		if (textMesh == null)
		{
			Awake();
		}

		text = text.Replace(@"\r", "\r");
		text = text.Replace(@"\n", "\n");
		textMesh.text = text;
		textMesh.Commit();
	}
}
