/*
 * A straight-segment barrier that stops signals of one element group. Setup copies the editor
 * group into the runtime property. Serialize and Deserialize round-trip the group and both
 * endpoint coordinates. TestBlock intersects a signal's line with the segment in GUI space.
 * Coordinates are parsed with the invariant culture, so the decimal separator does not depend on
 * the machine's locale.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SignalBlock : AbstractElement, ISignalBlock
{
    public ElementGroup signalBlockGroup
    {
        get;
        private set;
    }
    public ElementGroup blockGroup;
    public Vector2 start;
    public Vector2 end;

    public override void Setup(GameEngine engine)
    {
        base.Setup(engine);
        signalBlockGroup = blockGroup;
    }
    public override System.Collections.Hashtable Serialize()
    {
        Hashtable outtable = new Hashtable();
        outtable.Add("blockGroup", blockGroup);
        outtable.Add("sx", start.x);
        outtable.Add("sy", start.y);
        outtable.Add("ex", end.x);
        outtable.Add("ey", end.y);
        return outtable;
    }
    public override void Deserialize(XmlNode node, Dictionary<int, AbstractElement> elementLookup)
    {
        blockGroup = (ElementGroup)System.Enum.Parse(typeof(ElementGroup), node.Attributes["blockGroup"].InnerText);
        start = new Vector2(float.Parse(node.Attributes["sx"].InnerText, CultureInfo.InvariantCulture), float.Parse(node.Attributes["sy"].InnerText, CultureInfo.InvariantCulture));
        end = new Vector2(float.Parse(node.Attributes["ex"].InnerText, CultureInfo.InvariantCulture), float.Parse(node.Attributes["ey"].InnerText, CultureInfo.InvariantCulture));
    }

    public bool TestBlock(ElementGroup type, Vector3 signalStart, Vector3 signalEnd, out Vector3 blockPoint, GameDisplay display)
    {
        // Signals of other groups pass, and blockPoint is set to the signal's end.
        if (type != signalBlockGroup)
        {
            blockPoint = signalEnd;
            return false;
        }
        // The endpoints are converted to GUI positions so they share a space with signalStart and
        // signalEnd; LineIntersection supplies both the result and the hit point.
        return UtilsMath.LineIntersection(display.GetGUIPosition(start, false), display.GetGUIPosition(end, false), signalStart, signalEnd, out blockPoint);
    }
}
