/*
 * Captures one frame of input: the constructor copies what InputInterface reports at that moment,
 * setters override single axes, buttons, keys and mouse buttons, and ClearInputForLast turns an
 * input into one that releases everything. Encode and Decode both run one Transfer routine through
 * a Codec that either writes or reads, so the byte layout is defined once, in field order. Anchor
 * helpers shift positions between the left-bottom corner and the screen centre.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps only a touch's finger, phase and position, which the constructor copies from
/// InputInterface.touches.
/// </summary>
public struct VirtualTouch
{
	public int fingerId;
	public TouchPhase phase;
	public Vector3 position;
}

public class VirtualInputKeyframe
{
	// Updates since the recording started.
	public int updateCnt;
	public VirtualInput vinput;
}

// One frame's input for InputInterface to play. It starts as the input InputInterface reports now;
// the axis, button, key and mouse states hold only what was set.
public class VirtualInput
{
	public enum AnchorType
	{
		LEFT_BOTTOM,
		CENTER
	}

	public bool anyKey;
	public bool anyKeyDown;
	public string inputString;
	public Vector3 mousePosition;
	public bool mousePresent;
	public Vector2 mouseScrollDelta;
	public bool simulateMouseWithTouches;
	/// <summary>
	/// Can differ from virtualTouches.Length, since ClearInputForLast sets it to 0 but keeps the
	/// array, and Transfer stores both.
	/// </summary>
	public int virtualTouchCount;
	public VirtualTouch[] virtualTouches;
	public bool touchPressureSupported;
	public bool touchSupported;

	/// <summary>
	/// Each map stays null until a setter first writes it; the encoding keeps null apart from
	/// empty.
	/// </summary>
	public Dictionary<string, float> axisState;
	public Dictionary<string, float> axisRawState;
	public Dictionary<string, bool> buttonState;
	public Dictionary<string, bool> buttonDownState;
	public Dictionary<string, bool> buttonUpState;
	public Dictionary<KeyCode, bool> keyState;
	public Dictionary<KeyCode, bool> keyDownState;
	public Dictionary<KeyCode, bool> keyUpState;
	public bool[] mouseState;
	public bool[] mouseDownState;
	public bool[] mouseUpState;

	public string cheatString;

	// Positions are in screen-size units (divided by the screen's smaller side), from the anchor.
	public bool needScaleForScreen;
	public AnchorType anchorType;

	public VirtualInput()
	{
		anyKey = InputInterface.anyKey;
		anyKeyDown = InputInterface.anyKeyDown;
		inputString = InputInterface.inputString;
		mousePosition = InputInterface.mousePosition;
		mousePresent = InputInterface.mousePresent;
		mouseScrollDelta = InputInterface.mouseScrollDelta;
		simulateMouseWithTouches = InputInterface.simulateMouseWithTouches;
		virtualTouchCount = InputInterface.touchCount;
		virtualTouches = new VirtualTouch[virtualTouchCount];
		for (var i = 0; i < virtualTouchCount; ++i)
		{
			virtualTouches[i].fingerId = InputInterface.touches[i].fingerId;
			virtualTouches[i].phase = InputInterface.touches[i].phase;
			virtualTouches[i].position = InputInterface.touches[i].position;
		}
		touchPressureSupported = InputInterface.touchPressureSupported;
		touchSupported = InputInterface.touchSupported;
		cheatString = InputInterface.cheatString;
	}

	#region Setters
	public void SetAxis(string axisName, float value)
	{
		axisState = Set(axisState, axisName, value);
	}

	public void SetAxisRaw(string axisName, float value)
	{
		axisRawState = Set(axisRawState, axisName, value);
	}

	public void SetButtonState(string buttonName, bool value)
	{
		buttonState = Set(buttonState, buttonName, value);
	}

	public void SetButtonDownState(string buttonName, bool value)
	{
		buttonDownState = Set(buttonDownState, buttonName, value);
	}

	public void SetButtonUpState(string buttonName, bool value)
	{
		buttonUpState = Set(buttonUpState, buttonName, value);
	}

	public void SetKeyState(KeyCode key, bool value)
	{
		keyState = Set(keyState, key, value);
	}

	public void SetKeyDownState(KeyCode key, bool value)
	{
		keyDownState = Set(keyDownState, key, value);
	}

	public void SetKeyUpState(KeyCode key, bool value)
	{
		keyUpState = Set(keyUpState, key, value);
	}

	// The buttons not set keep the state InputInterface reports.
	public void SetMouseState(int button, bool value)
	{
		// Cloned on the first call, so writing a button here leaves InputInterface.mouseState
		// unchanged.
		mouseState = mouseState ?? (bool[])InputInterface.mouseState.Clone();
		mouseState[button] = value;
	}

	public void SetMouseDownState(int button, bool value)
	{
		// Down and up arrays start all false, sized like InputInterface's; an index past that size
		// throws IndexOutOfRangeException.
		mouseDownState = mouseDownState ?? new bool[InputInterface.mouseDownState.Length];
		mouseDownState[button] = value;
	}

	public void SetMouseUpState(int button, bool value)
	{
		mouseUpState = mouseUpState ?? new bool[InputInterface.mouseUpState.Length];
		mouseUpState[button] = value;
	}

	/// <summary>
	/// Creates the map on first use and returns it, so every setter stores the result back; a
	/// repeated key keeps the last value.
	/// </summary>
	static Dictionary<K, V> Set<K, V>(Dictionary<K, V> dict, K key, V value)
	{
		dict = dict ?? new Dictionary<K, V>();
		dict[key] = value;
		return dict;
	}
	#endregion

	// The input that releases everything InputInterface tracks, played after the last keyframe.
	public VirtualInput ClearInputForLast()
	{
		// inputString, mousePosition, mouseScrollDelta and cheatString keep the values from
		// construction.
		anyKey = false;
		anyKeyDown = false;
		// Only the count drops to 0; the touch array and its entries stay and are still encoded.
		virtualTouchCount = 0;
		// Every key InputInterface tracks now gets a released entry, not only the keys this input
		// set.
		foreach (var axisName in InputInterface.axisState.Keys)
		{
			SetAxis(axisName, 0f);
		}
		foreach (var axisName in InputInterface.axisRawState.Keys)
		{
			SetAxisRaw(axisName, 0f);
		}
		foreach (var buttonName in InputInterface.buttonState.Keys)
		{
			SetButtonState(buttonName, false);
		}
		foreach (var buttonName in InputInterface.buttonDownState.Keys)
		{
			SetButtonDownState(buttonName, false);
		}
		foreach (var buttonName in InputInterface.buttonUpState.Keys)
		{
			SetButtonUpState(buttonName, false);
		}
		foreach (var key in InputInterface.keyState.Keys)
		{
			SetKeyState(key, false);
		}
		foreach (var key in InputInterface.keyDownState.Keys)
		{
			SetKeyDownState(key, false);
		}
		foreach (var key in InputInterface.keyUpState.Keys)
		{
			SetKeyUpState(key, false);
		}
		// One loop over mouseState's length fills all three mouse arrays, so it relies on the
		// reported down and up arrays being at least that long.
		for (var i = 0; i < InputInterface.mouseState.Length; ++i)
		{
			SetMouseState(i, false);
			SetMouseDownState(i, false);
			SetMouseUpState(i, false);
		}
		return this;
	}

	#region Anchors
	/// <summary>
	/// CENTER is the screen middle in smaller-side units. On 1920x1080 the size is 1080, so the
	/// anchor is (0.889, 0.5, 0); in portrait 1080x1920 it is (0.5, 0.889, 0).
	/// </summary>
	static Vector3 AnchorPosition(AnchorType anchorType)
	{
		if (anchorType == AnchorType.LEFT_BOTTOM)
		{
			return Vector3.zero;
		}
		float size = Mathf.Min(Screen.width, Screen.height);
		return new Vector3(Screen.width * 0.5f / size, Screen.height * 0.5f / size, 0f);
	}

	// From the left-bottom corner to the anchor.
	public static void ConvertPosFromLBTo(AnchorType anchorType, ref Vector3 position)
	{
		position -= AnchorPosition(anchorType);
	}

	// From the anchor back to the left-bottom corner.
	public static void ConvertPosToLBFrom(AnchorType anchorType, ref Vector3 position)
	{
		// Undoes ConvertPosFromLBTo exactly only while the screen size is the same, since Screen
		// is read on each call.
		position += AnchorPosition(anchorType);
	}
	#endregion

	#region Encoding
	public List<byte> Encode()
	{
		var codec = new Codec(new List<byte>(), null, 0);
		Transfer(codec);
		return codec.output;
	}

	public void Decode(byte[] bytes, ref int index)
	{
		var codec = new Codec(null, bytes, index);
		Transfer(codec);
		// index ends just past this input's bytes, so inputs stored back to back decode one after
		// another.
		index = codec.index;
	}

	// Writes every field, or reads them back in the same order.
	void Transfer(Codec c)
	{
		// Encode and Decode depend on this exact order; moving, adding or removing a line changes
		// the byte layout, and earlier bytes then decode into the wrong fields.
		anyKey = c.Bool(anyKey);
		anyKeyDown = c.Bool(anyKeyDown);
		inputString = c.String(inputString);
		mousePosition = c.Vector(mousePosition);
		mousePresent = c.Bool(mousePresent);
		mouseScrollDelta = c.Vector(mouseScrollDelta);
		simulateMouseWithTouches = c.Bool(simulateMouseWithTouches);
		virtualTouchCount = c.Int(virtualTouchCount);
		// When reading, this is the stored array length, which sizes the new array;
		// virtualTouchCount is read separately and may be smaller.
		var touchCount = c.Int(virtualTouches.Length);
		if (c.output == null)
		{
			virtualTouches = new VirtualTouch[touchCount];
		}
		for (var i = 0; i < touchCount; ++i)
		{
			virtualTouches[i].fingerId = c.Int(virtualTouches[i].fingerId);
			virtualTouches[i].phase = (TouchPhase)c.Int((int)virtualTouches[i].phase);
			virtualTouches[i].position = c.Vector(virtualTouches[i].position);
		}
		touchPressureSupported = c.Bool(touchPressureSupported);
		touchSupported = c.Bool(touchSupported);
		// Passing the Codec's own methods as key and value handlers lets one routine write and
		// read every map type.
		axisState = c.Dictionary(axisState, c.String, c.Float);
		axisRawState = c.Dictionary(axisRawState, c.String, c.Float);
		buttonState = c.Dictionary(buttonState, c.String, c.Bool);
		buttonDownState = c.Dictionary(buttonDownState, c.String, c.Bool);
		buttonUpState = c.Dictionary(buttonUpState, c.String, c.Bool);
		keyState = c.Dictionary(keyState, c.Key, c.Bool);
		keyDownState = c.Dictionary(keyDownState, c.Key, c.Bool);
		keyUpState = c.Dictionary(keyUpState, c.Key, c.Bool);
		mouseState = c.Bools(mouseState);
		mouseDownState = c.Bools(mouseDownState);
		mouseUpState = c.Bools(mouseUpState);
		cheatString = c.String(cheatString);
		needScaleForScreen = c.Bool(needScaleForScreen);
		anchorType = (AnchorType)c.Int((int)anchorType);
	}

	// Writing, each method encodes the value and returns it; reading, it returns the next value.
	sealed class Codec
	{
		/// <summary>
		/// Exactly one of output and input_ is set. With output, each method writes its argument
		/// and returns it; without it, each reads from input_ at index and advances it.
		/// </summary>
		public readonly List<byte> output;
		readonly byte[] input_;
		public int index;

		public Codec(List<byte> output, byte[] input, int index)
		{
			this.output = output;
			input_ = input;
			this.index = index;
		}

		public int Int(int value)
		{
			if (output != null)
			{
				ByteEncoder.EncodeInt(output, value);
				return value;
			}
			return ByteEncoder.DecodeInt(input_, ref index);
		}

		public string String(string value)
		{
			if (output != null)
			{
				ByteEncoder.EncodeString(output, value);
				return value;
			}
			return ByteEncoder.DecodeString(input_, ref index);
		}

		public bool Bool(bool value)
		{
			return Int(value ? 1 : 0) != 0;
		}

		public float Float(float value)
		{
			// A float travels as its raw 32-bit pattern, so it round-trips bit for bit.
			return BitConverter.Int32BitsToSingle(Int(BitConverter.SingleToInt32Bits(value)));
		}

		public KeyCode Key(KeyCode value)
		{
			return (KeyCode)Int((int)value);
		}

		public Vector3 Vector(Vector3 value)
		{
			return new Vector3(Float(value.x), Float(value.y), Float(value.z));
		}

		public bool[] Bools(bool[] values)
		{
			// A count of -1 stands for a null array, so null decodes back to null and an empty
			// array to an empty one.
			var count = Int(values == null ? -1 : values.Length);
			if (count < 0)
			{
				return null;
			}
			// When reading into an input whose field already holds an array, that array is reused
			// and filled in place; a new one is made only when the field is null.
			var result = values ?? new bool[count];
			for (var i = 0; i < count; ++i)
			{
				result[i] = Bool(result[i]);
			}
			return result;
		}

		public Dictionary<K, V> Dictionary<K, V>(Dictionary<K, V> dict, Func<K, K> key, Func<V, V> value)
		{
			var count = Int(dict == null ? -1 : dict.Count);
			if (count < 0)
			{
				return null;
			}
			if (output != null)
			{
				foreach (var entry in dict)
				{
					key(entry.Key);
					value(entry.Value);
				}
				return dict;
			}
			var result = new Dictionary<K, V>();
			for (var i = 0; i < count; ++i)
			{
				// When reading, the default arguments are ignored and a new dictionary is filled,
				// so a key repeated in the bytes keeps its last value.
				var k = key(default(K));
				result[k] = value(default(V));
			}
			return result;
		}
	}
	#endregion
}
