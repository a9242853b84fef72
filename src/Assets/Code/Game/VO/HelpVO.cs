using System.Xml;

/// A page of the Help overlay, read from a <page> node of Data/help.
public class HelpVO
{
	public string title { get; private set; }
	public string image { get; private set; }
	public string text { get; private set; }

	public HelpVO (XmlNode node, string group)
	{
		title = node.Attributes["title"].Value;
		image = node.Attributes["image"].Value;
		text = node.InnerText;
	}
}
