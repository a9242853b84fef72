/*
 * Base for level objectives: subclasses decide completion against the engine, and the objective ID
 * travels through the element save and load hooks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

public abstract class AbstractObjective : AbstractElement {
    public int objectiveID;

    public abstract bool CheckComplete(GameEngine engine);
 
    public override Hashtable Serialize() {
        Hashtable props = new Hashtable();
        props.Add("oid", this.objectiveID);
        return props;
    }

    public override void Deserialize(XmlNode node, Dictionary<int, AbstractElement> elementLookup) {
        // Throws if the "oid" attribute is missing or not an integer.
        this.objectiveID = Int32.Parse(node.Attributes["oid"].InnerText);
    }
}
