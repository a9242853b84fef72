/*
 * Helpers that return changed copies of Color values; Color is a struct, so the caller's value
 * stays as it was.
 */
using UnityEngine;

public static class UtilsColor
{
	public static Color SetAlpha(this Color c, float a)
	{
		c.a = a;
		return c;
	}

	/// <summary>
	/// Scales only red, green and blue; alpha is kept.
	/// </summary>
	public static Color SetBrightness(Color c, float b)
	{
		c.r *= b;
		c.g *= b;
		c.b *= b;
		return c;
	}

	/// <summary>
	/// Takes 0–255 channels, e.g. (255, 128, 0) gives about (1, 0.502, 0) with alpha 1.
	/// </summary>
	public static Color RGB255( float r, float g, float b, float a = 255 )
	{
		return new Color (r/255, g/255, b/255, a/255);
	}
}
