/*
 * Base for level elements. Setup binds the element to the engine, resets its packet counter,
 * caches any display component, then raises EventSetup.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public abstract class AbstractElement : MonoBehaviour {
    [HideInInspector] public int creationID = -1;
    public event AbstractElementEvent EventSetup;

    public int packetIndex {
        get; set;
    }

    public GameEngine engine {
        get; private set;
    }

    public AbstractElementDisplay display {
        get; private set;
    }

    public virtual void Setup(GameEngine engine) {
        this.engine = engine;
        // Arriving packets take this counter as their order stamp and bump it.
        this.packetIndex = 0;

        display = this.GetComponent<AbstractElementDisplay>();

        if (this.EventSetup != null) {
            this.EventSetup(this);
        }
    }

    public abstract Hashtable Serialize();
    public abstract void Deserialize(XmlNode node, Dictionary<int, AbstractElement> elementLookup);

    /// <summary>
    /// Only valid after Setup, since engine is null until then.
    /// </summary>
    public virtual InformationPacket[] GetPackets() {
        return engine.GetPacketsAtElement(this);
    }

    public delegate void AbstractElementEvent(AbstractElement sender);
}
