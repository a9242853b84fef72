/*
 * Base for a MonoBehaviour that draws one game element and, by default, serves as its own hit-test
 * collider. SetupDisplay must run first: it stores the GameDisplay that HitTestLine reads, picks
 * the collider, sets the drop radius and marks IsSetup. Subclasses implement UpdateDisplay and
 * UpdatePosition and call DispatchUpdated to notify EventUpdated listeners. The other visual hooks
 * do nothing unless a subclass overrides them.
 */
using UnityEngine;
using System.Collections;

public abstract class AbstractElementDisplay : MonoBehaviour, IElementCollider
{
    public delegate void ElementDisplayEvent(AbstractElementDisplay sender);
    public event ElementDisplayEvent EventUpdated;

    public IElementCollider elementCollider{get; protected set;}
    public float dropRadius{get; protected set;}
    public bool IsSetup{get; private set;}
    protected GameDisplay _display;

    protected GameDisplay gameDisplay{
        // Searches the scene when SetupDisplay has not yet stored a display; that result is not
        // cached.
        get {return _display != null ? _display : FindObjectOfType<GameDisplay>(); }
    }

    public virtual void Shake(){}

    public virtual void ToggleAvailable(bool on, bool available, int index = 0){}

    public virtual void ToggleSignalNear(bool isNear, ITransmitter transmitter){}

    public virtual void PlayComplete(){}

    public virtual bool HitTestLine(Vector3 start, Vector3 end, ref Vector3 hitPoint, bool receiving)
    {
        // Reads _display directly rather than the fallback property, so it needs SetupDisplay to
        // have run.
        return UtilsMath.CircleIntersection(start, end, _display.GetGUIPosition(this.transform.position), _display.GetGUILength(GameDefs.kHaloRadiusW), ref hitPoint);
    }
    
    public virtual void SetupDisplay(GameDisplay display)
    {
        _display = display;
        // Keeps any collider a subclass assigned before setup.
        if (elementCollider == null)
        {
            elementCollider = this;
        }
        dropRadius = GameDefs.kHaloRadiusW;
        IsSetup = true;
    }

    protected T GetResource<T>(string resource, bool force = false) where T : Component{
            return UtilsGeneric.InstantiateResource<T>(resource);
    }

    protected void DispatchUpdated(){
        if (EventUpdated != null){
            EventUpdated(this);
        }
    }

    public abstract void UpdateDisplay(Hashtable props, bool prewarm);

    public abstract void UpdatePosition(bool resized = false);

}
