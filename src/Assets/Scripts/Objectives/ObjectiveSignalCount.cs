/*
 * Completes while the engine's signalCount is at or below signalTarget, and carries that target
 * through Serialize and Deserialize.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

public class ObjectiveSignalCount : AbstractObjective
{
	public int signalTarget;
	
	public override bool CheckComplete (GameEngine engine)
	{
		return engine.signalCount <= signalTarget;
	}
	
	public override Hashtable Serialize ()
	{
		Hashtable obj = base.Serialize();
		
		obj.Add("signalTarget", signalTarget);
		
		return obj;
	}
	
	public override void Deserialize (XmlNode node, Dictionary<int, AbstractElement> elementLookup)
	{
		base.Deserialize(node, elementLookup);
		// The node must have a signalTarget attribute holding integer text, or this line throws.
		signalTarget = int.Parse(node.Attributes["signalTarget"].InnerText);
	}
}
