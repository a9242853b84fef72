using System;
using System.Globalization;
using System.Xml;

/// How a signal type is drawn: the frames (rows of Textures/Game/Signals) along its line, and their speeds.
public class SignalTypeVO
{
	public string type { get; private set; }
	public int[] frames { get; private set; }
	public bool[] matchVisibleWidth { get; private set; }
	public int finishFrameIndex { get; private set; }
	public bool hasOffset { get; private set; }
	public float speedStart { get; private set; }
	public float speedNormal { get; private set; }
	public float speedChangeTime { get; private set; }

	public SignalTypeVO (XmlNode node)
	{
		type = node.Attributes["type"].Value;
		// frames and matchVisibleWidth are parallel comma lists, and the renderer indexes both by
		// frame. matchVisibleWidth needs at least as many entries as frames.
		frames = Array.ConvertAll(node.Attributes["frames"].Value.Split(','), int.Parse);
		matchVisibleWidth = Array.ConvertAll(node.Attributes["matchVisibleWidth"].Value.Split(','), bool.Parse);
		finishFrameIndex = int.Parse(node.Attributes["finishFrameIndex"].Value);
		hasOffset = bool.Parse(node.Attributes["hasOffset"].Value);
		// InvariantCulture makes "0.5" parse the same whatever the device locale is.
		speedStart = float.Parse(node.Attributes["speedStart"].Value, CultureInfo.InvariantCulture);
		speedNormal = float.Parse(node.Attributes["speedNormal"].Value, CultureInfo.InvariantCulture);
		speedChangeTime = float.Parse(node.Attributes["speedChangeTime"].Value, CultureInfo.InvariantCulture);
	}
}

/// A frame of the signal texture: its row id, pattern width in pixels and whether it repeats.
public class SignalFrameVO
{
	public int id { get; private set; }
	public float width { get; private set; }
	public bool loops { get; private set; }

	public SignalFrameVO (XmlNode node)
	{
		id = int.Parse(node.Attributes["id"].Value);
		width = float.Parse(node.Attributes["width"].Value);
		loops = bool.Parse(node.Attributes["loops"].Value);
	}
}
