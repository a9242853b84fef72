/*
 * Builds a horizontal row of result slots: slot 0 for the level as a whole, then one slot per
 * level objective. Each slot is a prefab chosen by objective type and platform, spaced evenly, and
 * dividers go between slots. On the first call the slots are stored in _objectives, and later
 * calls reuse them while adding no new dividers. Each slot that is complete and not locked raises
 * the star count on the overlay, with a longer delay for each one, and the row is then centred on
 * its parent.
 */
using UnityEngine;

public class ComponentResultsGameContent : MonoBehaviour
{
    public const float kSpacingWeb = 214;
    public const float kSpacingMobile = 294;

    private ComponentObjective[] _objectives;

    public void Setup(LevelVO level, ResultsVO result, bool IsWeb, OverlayResults overlay, bool locked)
    {
        float spacing = IsWeb? kSpacingWeb : kSpacingMobile;
        string platform = IsWeb? "_Web" : "_Mobile";
        int stars = result != null ? result.starsPrevious : 0;
        // l counts slot 0 plus one per objective, so a level with 3 objectives gives l = 4.
        int i = 0, l = level.objectives.Length + 1;
        int particleIndex = 0;
        // Read before the array is created, so it is true only when an earlier call has already
        // built the row, and that stops dividers from being added twice.
        bool cached = _objectives != null;

        if(_objectives == null)
        {
            _objectives = new ComponentObjective[l];
        }

        // setup objectives
        for(; i < l; i++)
        {
            // vars
            ObjectiveVO objective = i == 0? null : level.objectives[i - 1];
            string icon = string.Empty;
            if(i == 0)
            {
                // Slot 0 has no objective, so its icon is fixed and its completion comes from
                // result.wasComplete instead of the completed-objective list.
                icon = "PrefabObjectiveComplete";
            }
            else
            {
                switch(objective.type)
                {
                case ObjectiveType.Target: icon = "PrefabObjectiveTargetAmount"; break;
                case ObjectiveType.Signals: icon = "PrefabObjectiveSignals"; break;
                case ObjectiveType.CrossedWires: icon = "PrefabObjectiveCrossedWires"; break;
                }
            }

            // result?
            bool complete = result != null && ((objective == null && !result.wasComplete) || (objective != null && System.Array.IndexOf(result.completedObjectives, objective) != -1));

            // instantiate
            ComponentObjective o = (_objectives[i] != null)? _objectives[i] : UtilsGeneric.InstantiateResource<ComponentObjective>("Prefabs/View/Components/" + icon + platform);
            o.transform.parent = transform;
            // Slot i sits at i * spacing, so on mobile slot 2 is at x = 588.
            o.transform.localPosition = new Vector3(i * spacing, 0f, 0f);

            // setup
            o.Setup(objective, level, complete, locked, (0.7f + particleIndex * 0.7f));

            // cache
            _objectives[i] = o;

            // save
            if(complete && !locked) 
            {
                stars ++;
                // Stars count up from result.starsPrevious, and each earned star gets a delay of
                // 0.7, 1.4, 2.1 and so on, matching the delay passed to its slot's Setup.
                overlay.SetStars(stars, (0.7f + particleIndex * 0.7f));
                particleIndex ++;
            }

            // divider
            if(i < l - 1 && l > 1 && !cached) 
            {
                Transform divider = UtilsGeneric.InstantiateResource("Prefabs/View/Components/PrefabResultsDivider" + platform);
                divider.parent = transform;
                Vector3 pos = divider.localPosition;
                // Each divider sits halfway between slots i and i + 1, so on web the first one is
                // at x = 107.
                divider.localPosition = UtilsGeneric.SnapToPixel(new Vector3((i + 0.5f) * spacing, pos.y, 0));
            }
        }

        // align centre
        Vector3 p = transform.localPosition;
        // Shifts the row left by half its span: 4 slots on web give -(3 * 214) / 2 = -321, which
        // puts the middle slot gap on the parent's origin.
        transform.localPosition = UtilsGeneric.SnapToPixel(new Vector3(-((l - 1) * spacing) * 0.5f, p.y, p.z));
    }

}
