/*
 * Holds one world's map data and palette. The plain constructor sets every colour to white, the
 * names to empty and starsToUnlock to 0. The XML constructor chains to it and reads the rest from
 * attributes, each of which must be present. The levels array starts empty and has a public setter
 * for other code to fill.
 */
using System;
using System.Xml;
using UnityEngine;

/// A world of the level map, read from a <world> node of Data/levelStructure.
public class WorldVO
{
	public int id { get; private set; }
	public string name { get; private set; }
	public string shapeName { get; private set; }
	public string iconName { get; private set; }
	public int starsToUnlock { get; private set; }
	public Color buttonColor { get; private set; }
	public Color color1 { get; private set; }
	public Color color2 { get; private set; }
	public Color colorDark1 { get; private set; }
	public Color colorDark2 { get; private set; }
	public int[] levels { get; set; }

	public WorldVO (int id, string name)
	{
		this.id = id;
		this.name = name;
		this.shapeName = string.Empty;
		this.iconName = string.Empty;
		this.buttonColor = this.color1 = this.color2 = this.colorDark1 = this.colorDark2 = Color.white;
		this.levels = new int[0];
	}

	public WorldVO (XmlNode node) : this(int.Parse(node.Attributes["id"].Value), node.Attributes["name"].Value)
	{
		shapeName = node.Attributes["shapeName"].Value;
		iconName = node.Attributes["iconName"].Value;
		starsToUnlock = int.Parse(node.Attributes["starsToUnlock"].Value);
		buttonColor = ParseColor(node, "buttonColor");
		color1 = ParseColor(node, "color1");
		color2 = ParseColor(node, "color2");
		colorDark1 = ParseColor(node, "colorDark1");
		colorDark2 = ParseColor(node, "colorDark2");
	}

	private static Color ParseColor (XmlNode node, string attribute)
	{
		// Expects three comma-separated numbers such as "255,128,0". Fewer than three parts throws
		// IndexOutOfRangeException, and any extra parts are ignored.
		string[] rgb = node.Attributes[attribute].Value.Split(',');
		return UtilsColor.RGB255(float.Parse(rgb[0]), float.Parse(rgb[1]), float.Parse(rgb[2]));
	}
}
