/*
 * Dictionary lookups that give a supplied default for a missing key, plus a multi-line text dump
 * of a string-keyed dictionary.
 */
using System.Collections.Generic;
using System.Linq;

public static class DictionaryExtensions
{
	public static V GetValue<K, V>(this Dictionary<K, V> dict, K key, V defaultValue)
	{
		V value;
		return dict.TryGetValue(key, out value) ? value : defaultValue;
	}

	public static T GetValue<T>(this Dictionary<string, object> dict, string key, T defaultValue)
	{
		object value;
		// A stored value of another type, or a stored null, fails the type test and also gives the
		// default.
		return dict.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
	}

	public static string ToPrettyString(this Dictionary<string, object> dict)
	{
		return "{\n" + string.Join(",\n", dict.Select(entry => "  " + entry.Key + ": " + entry.Value)) + "\n}";
	}
}
