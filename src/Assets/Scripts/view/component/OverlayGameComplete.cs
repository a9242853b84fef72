/*
 * Completion overlay registered under the name "GameComplete".
 */
using UnityEngine;
using Holoville.HOTween;

public class OverlayGameComplete : OverlayComplete
{
    public const string OVERLAY = "GameComplete";

    public OverlayGameComplete() : base(OVERLAY)
    {
    }
}
