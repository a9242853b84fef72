using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

/*
 * An Objective where an individual element in the game world has to have packets of information activated at it.
 * 
 * It reuses the AbstractElementDisplay system to check the 'active' state of the element. But it also requires a display which displays the star rings.
 */
public class ObjectiveTargetValue : AbstractObjective
{
	public AbstractTransmitterReceiver informationTarget;
	
	private AbstractElementDisplay _elementDisplay;
	private StarRing _ring;
	
	public override void Setup (GameEngine engine)
	{
		base.Setup(engine);
		
		_ring = UtilsGeneric.InstantiateResource<StarRing>("Prefabs/Game/Display/PrefabStarRing");
		_ring.transform.position = informationTarget.transform.position;
		_ring.Setup(informationTarget, _elementDisplay);
	}
	
	public override bool CheckComplete (GameEngine engine)
	{
		return informationTarget.HasInformationTarget && informationTarget.informationAvailable > 0;
	}
	
	public override Hashtable Serialize ()
	{
		Hashtable obj = base.Serialize();
		
		obj.Add("informationTarget", informationTarget != null ? informationTarget.creationID : -1);
		
		return obj;
	}
	
	public override void Deserialize (XmlNode node, Dictionary<int, AbstractElement> elementLookup)
	{
		base.Deserialize(node, elementLookup);
		
		int targetID = int.Parse(node.Attributes["informationTarget"].InnerText);
		
		if (targetID > -1 && elementLookup.ContainsKey(targetID))
		{
			informationTarget = elementLookup[targetID] as AbstractTransmitterReceiver;
			
			_elementDisplay = informationTarget.GetComponent<AbstractElementDisplay>();
			
			_elementDisplay.EventUpdated += HandleEventUpdated;
		}
	}
	
	protected void OnDestroy()
	{
		if (_elementDisplay != null)
		{
			_elementDisplay.EventUpdated -= HandleEventUpdated;
		}
	}
	
	private void HandleEventUpdated (AbstractElementDisplay sender)
	{
		_ring.ToggleActive(informationTarget.informationAvailable > 0);
	}
}
