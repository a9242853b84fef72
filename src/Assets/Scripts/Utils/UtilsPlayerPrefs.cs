/*
 * Turns lists and dictionaries into comma-separated text with each item's ToString and parses it
 * back with Convert.ChangeType, silently dropping entries that fail to convert.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public static class UtilsPlayerPrefs
{
	/// <summary>
	/// One buffer shared by both serializers; each call clears it first.
	/// </summary>
	private static StringBuilder _builder = new StringBuilder();

	public static string SerializeList<T>( List<T> list )
	{
		_builder.Length = 0;
		foreach( T data in list )
		{
			_builder.AppendFormat("{0},", data.ToString());
		}
		
		if( _builder.Length == 0 )
		{
			return string.Empty;
		}
		// Drops the trailing comma: [1, 2, 3] gives "1,2,3".
		_builder.Length--;
		return _builder.ToString();
	}

	public static List<T> DeserializeList<T>( string data )
	{
		List<T> list = new List<T> ();
		string[] args = data.Split(',');
		for( int i = 0, imax = args.Length; i < imax; i++ )
		{
			// Items that fail conversion are skipped without error, so the result may be shorter
			// than the input.
			try{
				list.Add((T)Convert.ChangeType(args[i], typeof(T)));
			}
			catch{}
		}
		return list;
	}

	public static string SerializeDictionary<K,V>( Dictionary<K,V> dict )
	{
		_builder.Length = 0;
		foreach( KeyValuePair<K,V> pair in dict )
		{
			_builder.AppendFormat("{0}:{1},", pair.Key.ToString(), pair.Value.ToString());
		}
		
		if( _builder.Length == 0 )
		{
			return string.Empty;
		}
		_builder.Length--;
		return _builder.ToString();
	}

	public static Dictionary<K,V> DeserializeDictionary<K,V>( string data )
	{
		Dictionary<K,V> dict = new Dictionary<K,V> ();
		string[] args = data.Split(',');
		for( int i = 0, imax = args.Length; i < imax; i++ )
		{
			// Only the first two ':' parts are used; "a:1" gives key "a" and value 1.
			string[] arg = args[i].Split(':');
			try{
				K key = (K)Convert.ChangeType( arg[ 0 ], typeof(K) );
				V value = (V)Convert.ChangeType( arg[ 1 ], typeof(V) );
				// An entry with no value, a failed conversion or a repeated key throws and is
				// skipped; for a repeated key the first value stays.
				dict.Add( key, value );
			}
			catch{}
		}
		return dict;
	}
}
