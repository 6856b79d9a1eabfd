/*
 * Stores a string inside SafeValue as UTF-8 bytes, defaulting to an empty string; a null string
 * makes encoding throw.
 */
using UnityEngine;

// Safe string

public class SafeString : SafeValue<string>
{
	public SafeString(string value) : base(value)
	{
	}

	protected override string ToValue(byte[] bytes)
	{
		return System.Text.Encoding.UTF8.GetString(bytes);
	}

	protected override byte[] ToBytes(string source)
	{
		return System.Text.Encoding.UTF8.GetBytes(source);
	}

	protected override string GetDefaultValue()
	{
		return string.Empty;
	}
}
