/*
 * Stores a float inside SafeValue as the four bytes BitConverter produces, defaulting to 0.
 */
using UnityEngine;
using System;

// Safe float

public class SafeFloat : SafeValue<float>
{
	public SafeFloat(float value) : base(value)
	{
	}

	protected override float ToValue(byte[] bytes)
	{
		return BitConverter.ToSingle(bytes, 0);
	}

	protected override byte[] ToBytes(float source)
	{
		return BitConverter.GetBytes(source);
	}

	protected override float GetDefaultValue()
	{
		return 0f;
	}
}
