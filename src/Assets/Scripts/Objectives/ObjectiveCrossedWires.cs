/*
 * Compares every ordered pair of distinct signals in the engine and reports the objective
 * incomplete as soon as two non-cell segments intersect.
 */
using UnityEngine;

/*
 * An Objective which is complete when no two signals, other than
 * cell signals, cross each other.
 */
public class ObjectiveCrossedWires : AbstractObjective
{
	public override bool CheckComplete (GameEngine engine)
	{
		for (int i = 0, j = engine.signals.Count; i < j; i++)
		{
			Signal signalA = engine.signals[i];
			
			// Signal A is tested only between 1% and 99% of its length, so segments that merely
			// meet at a shared end element are not counted as crossing.
			Vector3 p0 = Vector3.Lerp(signalA.from.transform.position, signalA.to.transform.position, 0.01f);
			Vector3 p1 = Vector3.Lerp(signalA.from.transform.position, signalA.to.transform.position, 0.99f);
			
			for (int k = 0; k < j; k++)
			{
				Signal signalB = engine.signals[k];
				
				if (signalA != signalB && signalB.type != SignalType.Cell && signalA.type != SignalType.Cell)
				{
					// Signal B is trimmed more, to 5%–95%; for a 10-unit signal that drops 0.5
					// units at each end, against 0.1 for signal A.
					Vector3 p2 = Vector3.Lerp(signalB.from.transform.position, signalB.to.transform.position, 0.05f);
					Vector3 p3 = Vector3.Lerp(signalB.from.transform.position, signalB.to.transform.position, 0.95f);
					
					Vector3 p4 = Vector3.zero;
					
					if (UtilsMath.LineIntersection(p0, p1, p2, p3, out p4))
					{
						return false;
					}
				}
			}
		}
		
		return true;
	}
}
