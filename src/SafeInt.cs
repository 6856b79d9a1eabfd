/*
 * Stores an int inside SafeValue as the four bytes BitConverter produces, defaulting to 0.
 */
using UnityEngine;
using System;

// Safe int

public class SafeInt : SafeValue<int>
{
	public SafeInt(int value) : base(value)
	{
	}

	protected override int ToValue(byte[] bytes)
	{
		return BitConverter.ToInt32(bytes, 0);
	}

	protected override byte[] ToBytes(int source)
	{
		return BitConverter.GetBytes(source);
	}

	protected override int GetDefaultValue()
	{
		return 0;
	}
}
