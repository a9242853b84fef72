/*
 * Declares a receiver that adds nothing to the inherited Receiver behaviour.
 */
using System;
using UnityEngine;

[Serializable]
public class Shard : Receiver
{
}
