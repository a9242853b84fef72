using System;
using System.Xml;

public enum ObjectiveType
{
	Target,
	Signals,
	CrossedWires
}

/// A level's objective (bonus star); its id is the oid of the objective element in the level file.
public class ObjectiveVO
{
	public int id { get; private set; }
	public ObjectiveType type { get; private set; }
	public string copy { get; private set; }

	public ObjectiveVO (XmlNode node)
	{
		id = int.Parse(node.Attributes["id"].Value);
		type = (ObjectiveType)Enum.Parse(typeof(ObjectiveType), node.Attributes["type"].Value);
		copy = node.Attributes["copy"].Value;
	}
}
