/*
 * A hexagonal barrier that stops signals of one element group. Setup builds six corner offsets
 * from radius and flip. TestBlock then tests the signal's line against each of the six edges in
 * GUI space and reports the first edge hit, in corner order. flip is optional in XML and defaults
 * to false.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SignalBlockHexagon : AbstractElement, ISignalBlock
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
    public Vector3[] points
    {
        get;
        private set;
    }
    public ElementGroup blockGroup;
    public float radius = 6;
    public bool flip;

    public override void Setup(GameEngine engine)
    {
        signalBlockGroup = blockGroup;
        blockRadius = radius;
        // Corners are built from radius and flip as they stand at Setup; changing either later
        // needs another SetupPoints call.
        SetupPoints();
        base.Setup(engine);
    }
    public override System.Collections.Hashtable Serialize()
    {
        Hashtable outtable = new Hashtable();
        outtable.Add("blockGroup", blockGroup);
        outtable.Add("radius", radius);
        outtable.Add("flip", flip);
        return outtable;
    }
    public override void Deserialize(XmlNode node, Dictionary<int, AbstractElement> elementLookup)
    {
        blockGroup = (ElementGroup)System.Enum.Parse(typeof(ElementGroup), node.Attributes["blockGroup"].InnerText);
        radius = float.Parse(node.Attributes["radius"].InnerText, CultureInfo.InvariantCulture);
        // A missing flip attribute reads as false.
        flip = node.Attributes["flip"] != null ? bool.Parse(node.Attributes["flip"].InnerText) : false;
    }

    public bool TestBlock(ElementGroup type, Vector3 A, Vector3 B, out Vector3 blockPoint, GameDisplay display)
    {
        blockPoint = B;
        if (type != signalBlockGroup)
        {
            return false;
        }
        for (int i = 0, icount = points.Length; i < icount; i++)
        {
            Vector3 worldA = display.GetGUIPosition(transform.position + points[i], false);
            // The modulo closes the shape: at i = 5 the edge joins corner 5 back to corner 0.
            Vector3 worldB = display.GetGUIPosition(transform.position + points[(i + 1)%icount], false);
            // The first intersecting edge in corner order wins, which is not necessarily the edge
            // nearest A.
            if(UtilsMath.LineIntersection(A, B, worldA, worldB, out blockPoint))
            {
                return true;
            }
        }
        return false;
    }

    public void SetupPoints()
    {
        points = new Vector3[6];
        float startAngle = flip ? 90 : 0;
        for (int i = 0; i < 6; i++)
        {
            // Without flip the corners sit at 0, 60, …, 300 degrees, so corner 0 is (radius, 0,
            // 0); with flip they start at 90, so corner 0 is (0, radius, 0).
            float si = (startAngle + i * 60) * Mathf.Deg2Rad;
            points[i] = new Vector3(Mathf.Cos(si) * radius, Mathf.Sin(si) * radius, 0);
        }
    }
}
