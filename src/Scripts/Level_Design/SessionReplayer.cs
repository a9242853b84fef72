/*
 * Replays a recorded session against the loaded level. Setup has to supply the session before
 * Unity calls Start, or nothing runs. Start finds the GameEngine, loads the actions and maps each
 * AbstractElement by its creation ID. HandleAction then takes the actions in order and re-creates
 * or removes signals between the elements named by those IDs. Each call schedules the next one
 * with Invoke.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SessionReplayer : MonoBehaviour {
    [SerializeField] private SessionVO _session;
    private GameEngine _engine;
    private int _index;
    private RecordedAction[] _actions;
    private Dictionary<int, AbstractElement> _lookup;

    public void Setup(SessionVO session) {
        this._session = session;
    }

    protected void Start() {
        if (this._session != null) {
            this._index = 0;
            this._engine = GameObject.FindObjectOfType<GameEngine>();
            this._actions = this._session.GetActions();

            this._lookup = new Dictionary<int, AbstractElement>();
            AbstractElement[] elements = GameObject.FindObjectsOfType<AbstractElement>();
            foreach (AbstractElement e in elements) {
                // Dictionary.Add throws if two elements share a creation ID.
                this._lookup.Add(e.creationID, e);
            }

            if (this._actions.Length > 0) {
                // The first action runs after a fixed one-second delay, whatever its recorded
                // time.
                this.Invoke("HandleAction", 1.0f);
            }
        }
    }

    private void HandleAction() {
        RecordedAction a = this._actions[this._index];
        Debug.Log(a.type);

        // A CREATE action uses only its first signal entry. Any other type treats every entry as a
        // signal to remove, and all of them go to the engine in one call.
        if (a.type == RecordedActionType.CREATE) {
            string[] from_to = a.signals[0].Split(new char[] { ':' });
            AbstractElement fromElement = GetElement(int.Parse(from_to[0]));
            AbstractElement toElement = GetElement(int.Parse(from_to[1]));

            this._engine.CreateSignal((fromElement as ITransmitter), (toElement as IReceiver));
        } else {
            List<Signal> signalsToRemove = new List<Signal>();
            foreach (string s in a.signals) {
                string[] from_to = s.Split(new char[] { ':' });
                AbstractElement fromElement = GetElement(int.Parse(from_to[0]));
                AbstractElement toElement = GetElement(int.Parse(from_to[1]));
                signalsToRemove.Add( this._engine.GetSignal((fromElement as ITransmitter), (toElement as IReceiver)));
            }
            this._engine.RemoveSignals(signalsToRemove);
            
        }

        this._index++;
        if (this._index < this._actions.Length) {
            RecordedAction next = this._actions[this._index];
            // The wait is the gap between the recorded times, so actions at 2.5 and 4.0 are run
            // 1.5 seconds apart.
            float t = next.time - a.time;

            // Move on to next one
            this.Invoke("HandleAction", t);
        } else {
            Debug.Log("FINISHED");
        }
    }

    private AbstractElement GetElement(int creationID) {
        if (this._lookup.ContainsKey(creationID)) {
            return this._lookup[creationID];
        }
        Debug.Log(creationID);
        // Throwing here skips the Invoke at the end of HandleAction, so no later actions are
        // played.
        throw new UnityException("Can't find level component, level must have changed since session was recorded.");
    }
}
