/*
 * Holds one level's map data. The parsed attributes and objectives come from a <level> node, while
 * links to neighbouring levels are collected separately, as ids, through AddNextLevel and
 * AddPrevLevel. The plain constructor gives code-built levels empty defaults, and the XML
 * constructor chains to it and then overwrites every field it reads.
 */
using System;
using System.Collections.Generic;
using System.Xml;

/// A level (network) of a world, read from a <level> node of Data/levelStructure; its elements are in Data/Levels/<file>.
public class LevelVO
{
	public int id { get; private set; }
	public int worldID { get; private set; }
	public int worldIndex { get; set; }
	public string name { get; private set; }
	public string file { get; private set; }
	public float x { get; private set; }
	public float y { get; private set; }
	public int[] next { get; private set; }
	public ObjectiveVO[] objectives { get; private set; }
	public string helpGroup { get; private set; }
	public int helpPage { get; private set; }
	public string tutorial { get; private set; }

	private List<int> _nextLevels = new List<int>();
	private List<int> _prevLevels = new List<int>();

	/// <summary>
	/// Leaves x, y and helpPage at 0 and tutorial at null.
	/// </summary>
	public LevelVO (int id, int worldID, string name, string file)
	{
		this.id = id;
		this.worldID = worldID;
		this.name = name;
		this.file = file;
		this.next = new int[0];
		this.objectives = new ObjectiveVO[0];
		this.helpGroup = string.Empty;
	}

	/// <summary>
	/// Every attribute except tutorial must be present, because the XmlAttributeCollection indexer
	/// returns null for a missing one and reading its Value throws.
	/// </summary>
	public LevelVO (XmlNode node, int worldID) : this(int.Parse(node.Attributes["id"].Value), worldID, node.Attributes["name"].Value, node.Attributes["file"].Value)
	{
		x = float.Parse(node.Attributes["x"].Value);
		y = float.Parse(node.Attributes["y"].Value);
		// RemoveEmptyEntries turns "3,5," into [3, 5] and an empty attribute into an empty array
		// rather than a parse failure.
		next = Array.ConvertAll(node.Attributes["next"].Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries), int.Parse);
		helpGroup = node.Attributes["helpGroup"].Value;
		helpPage = int.Parse(node.Attributes["helpPage"].Value);
		tutorial = node.Attributes["tutorial"] != null ? node.Attributes["tutorial"].Value : string.Empty;

		XmlNodeList nodes = node.SelectNodes("objective");
		objectives = new ObjectiveVO[nodes.Count];
		for (int i = 0; i < nodes.Count; i++) {
			objectives[i] = new ObjectiveVO(nodes[i]);
		}
	}

	public void AddNextLevel (LevelVO level)
	{
		_nextLevels.Add(level.id);
	}

	public void AddPrevLevel (LevelVO level)
	{
		_prevLevels.Add(level.id);
	}

	/// <summary>
	/// Returns the live list, not a copy, so a caller's changes show up here.
	/// </summary>
	public List<int> GetNextLevels ()
	{
		return _nextLevels;
	}

	public List<int> GetPrevLevels ()
	{
		return _prevLevels;
	}
}
