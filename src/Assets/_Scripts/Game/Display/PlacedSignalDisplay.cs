/*
 * Empty edit-mode component that forces a PlacedSignal onto its GameObject.
 */
using UnityEngine;

[ExecuteInEditMode, RequireComponent(typeof(PlacedSignal))]
public class PlacedSignalDisplay : MonoBehaviour
{
}
