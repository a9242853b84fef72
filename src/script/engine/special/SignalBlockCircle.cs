/*
 * A circular barrier centred on the object's position that stops signals of one element group.
 * Setup copies the editor group and radius into runtime properties. TestBlock converts the centre
 * and radius into GUI space and tests the signal's line against that circle.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SignalBlockCircle : AbstractElement, ISignalBlock
{
    public ElementGroup signalBlockGroup
    {
        get;
        private set;
    }
    public float blockRadius
    {
        get;
        private set;
    }
    public ElementGroup blockGroup;
    /// <summary>
    /// World-space radius, 6 by default; TestBlock turns it into a GUI length, and Setup copies it
    /// into blockRadius.
    /// </summary>
    public float radius = 6;

    public override void Setup(GameEngine engine)
    {
        base.Setup(engine);
        signalBlockGroup = blockGroup;
        blockRadius = radius;
    }
    public override System.Collections.Hashtable Serialize()
    {
        Hashtable outtable = new Hashtable();
        outtable.Add("blockGroup", blockGroup);
        outtable.Add("radius", radius);
        return outtable;
    }
    public override void Deserialize(XmlNode node, Dictionary<int, AbstractElement> elementLookup)
    {
        blockGroup = (ElementGroup)System.Enum.Parse(typeof(ElementGroup), node.Attributes["blockGroup"].InnerText);
        radius = float.Parse(node.Attributes["radius"].InnerText, CultureInfo.InvariantCulture);
    }

    public bool TestBlock(ElementGroup type, Vector3 A, Vector3 B, out Vector3 blockPoint, GameDisplay display)
    {
        // blockPoint starts at B so it holds the signal's end when nothing blocks;
        // CircleIntersection gets it by ref and may replace it with the hit point.
        blockPoint = B;
        if (type != signalBlockGroup)
        {
            return false;
        }
        return UtilsMath.CircleIntersection(A, B, display.GetGUIPosition(transform.position, false), display.GetGUILength(radius, false), ref blockPoint);
    }
}
