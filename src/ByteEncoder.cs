/*
 * Writes ints and strings into a byte list and reads them back from an array through an index
 * passed by reference. Each Decode call moves that index past what it read, so values must be
 * decoded in the order they were encoded.
 */
using System;
using System.Collections.Generic;
using System.Text;

// Ints as BitConverter writes them, strings as their UTF-8 length then bytes (-1 for null).
public static class ByteEncoder
{
	public static void EncodeInt(List<byte> bytes, int value)
	{
		bytes.AddRange(BitConverter.GetBytes(value));
	}

	public static int DecodeInt(byte[] bytes, ref int index)
	{
		var value = BitConverter.ToInt32(bytes, index);
		index += sizeof(int);
		return value;
	}

	public static void EncodeString(List<byte> bytes, string value)
	{
		if (value == null)
		{
			EncodeInt(bytes, -1);
			return;
		}
		var data = Encoding.UTF8.GetBytes(value);
		EncodeInt(bytes, data.Length);
		bytes.AddRange(data);
	}

	public static string DecodeString(byte[] bytes, ref int index)
	{
		var length = DecodeInt(bytes, ref index);
		// Any negative length, such as the -1 written for null, gives null without moving past
		// further data; an empty string writes 0 and reads back empty.
		if (length < 0)
		{
			return null;
		}
		var value = Encoding.UTF8.GetString(bytes, index, length);
		index += length;
		return value;
	}
}
