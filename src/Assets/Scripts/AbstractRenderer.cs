/*
 * Declares an empty abstract base type with no members or behavior.
 */
using UnityEngine;

public abstract class AbstractRenderer {

}
