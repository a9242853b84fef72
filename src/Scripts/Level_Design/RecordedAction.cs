/*
 * Stores one recorded connection action and turns it to and from a comma-separated line of the
 * form type number, time, then signal entries. Each signal entry is "fromID:toID", built from the
 * creation IDs of the signal's endpoint elements. Time is written and read with the invariant
 * culture, so the text parses back the same on any locale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class RecordedAction {
    public RecordedAction(string action) {
        Decode(action);
    }

    public RecordedAction(RecordedActionType type, float time) {
        this.type = type;
        this.time = time;
        this.signals = new List<string>();
    }

    public RecordedActionType type {
        get; private set;
    }

    public float time {
        get; private set;
    }

    public List<string> signals {
        get; private set;
    }

    public string Encode() {
        string signalsString = string.Empty;
        for (int i = 0, c = signals.Count; i < c; i++) {
            signalsString += signals[i] + (i < c - 1 ? "," : string.Empty);
        }
        // Time is rounded to hundredths, so 3.14159 becomes 3.14. The type is written as its
        // integer, which Enum.Parse in Decode accepts.
        return ((int)type) + "," + (Mathf.Round(time * 100) / 100).ToString(CultureInfo.InvariantCulture) + "," + signalsString;
    }

    public void Decode(string action) {
        string[] vals = action.Split(new char[] { ',' });
        type = (RecordedActionType)Enum.Parse(typeof(RecordedActionType), vals[0]);
        time = float.Parse(vals[1], CultureInfo.InvariantCulture);
        signals = new List<string>();

        // Every field after the first two is one signal entry, because an entry holds a colon and
        // never a comma.
        for (int i = 2, c = vals.Length; i < c; i++) {
            signals.Add(vals[i]);
        }
    }

    public void AddSignal(Signal signal) {
        AbstractElement from = (signal.from as MonoBehaviour).GetComponent<AbstractElement>();
        AbstractElement to = (signal.to as MonoBehaviour).GetComponent<AbstractElement>();
        this.signals.Add(from.creationID + ":" + to.creationID);
    }
}
