/*
 * Records a link between two elements, a from end and a to end, and persists it as their creation
 * IDs, writing -1 for an end that is unset.
 */
using System;
using System.Collections;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PlacedSignal : AbstractElement
{
    public AbstractElement from;
    public AbstractElement to;

    public override System.Collections.Hashtable Serialize()
    {
        Hashtable outtable = new Hashtable();
        outtable.Add("from", from != null ? from.creationID : -1);
        outtable.Add("to", to != null ? to.creationID : -1);

        return outtable;
    }
    public override void Deserialize(XmlNode node, Dictionary<int, AbstractElement> elementLookup)
    {
        int fromID = int.Parse(node.Attributes["from"].InnerText);
        int toID = int.Parse(node.Attributes["to"].InnerText);
        // An ID of -1, or one absent from the lookup, leaves that end unchanged, so a link can
        // load with either end null.
        if (fromID > -1 && elementLookup.ContainsKey(fromID))
        {
            from = elementLookup[fromID];
        }
        if (toID > -1 && elementLookup.ContainsKey(toID))
        {
            to = elementLookup[toID];
        }
    }
}
