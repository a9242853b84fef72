/*
 * Registers OverlayResults under the ResultsWeb name, which OverlayHelp reopens when closing.
 */
using UnityEngine;

public class OverlayResultsWeb : OverlayResults {

	public const string OVERLAY = "ResultsWeb";

	public OverlayResultsWeb () : base(OVERLAY) {

	}
}
