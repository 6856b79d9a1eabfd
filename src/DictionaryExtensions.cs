using System.Collections.Generic;

public static class DictionaryExtensions
{
	public static V GetValue<K, V>(this Dictionary<K, V> dict, K key, V defaultValue)
	{
		V value;
		return dict.TryGetValue(key, out value) ? value : defaultValue;
	}
}
