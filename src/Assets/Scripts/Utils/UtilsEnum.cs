using System;
using UnityEngine;

public static class UtilsEnum
{
	// returns an array of the values inside an enum type
	public static Array GetEnumValues <T> ()
	{
		return Enum.GetValues(typeof(T));
	}

	private static System.Random _random;
	// returns a random value inside an enum type
	public static T GetRandomEnumValue <T> ()
	{
		Array values = GetEnumValues <T> ();
		if (_random == null) _random = new System.Random();
		return (T)values.GetValue (_random.Next(values.Length));
	}
}
