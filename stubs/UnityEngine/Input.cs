// Stand-in for the Unity engine (the host): the input devices. The host sets keys, mouse buttons, the
// mouse position and axes with SetKey, SetMouseButton, SetMousePosition and SetAxis (not Unity's); Down
// and Up are what changed since the previous frame. What no one sets reads as on a machine without that
// device.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum KeyCode
	{
		Space = 32
	}

	public enum TouchPhase
	{
	}

	public enum DeviceOrientation
	{
		Unknown
	}

	public enum IMECompositionMode
	{
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public struct AccelerationEvent
	{
	}

	public sealed class Compass
	{
	}

	public sealed class Gyroscope
	{
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> keys_ = new HashSet<KeyCode>();
		static HashSet<KeyCode> lastKeys_ = new HashSet<KeyCode>();
		static HashSet<KeyCode> keysDown_ = new HashSet<KeyCode>();
		static HashSet<KeyCode> keysUp_ = new HashSet<KeyCode>();
		static readonly bool[] mouse_ = new bool[3];
		static readonly bool[] lastMouse_ = new bool[3];
		static readonly bool[] mouseDown_ = new bool[3];
		static readonly bool[] mouseUp_ = new bool[3];
		static readonly Dictionary<string, float> axes_ = new Dictionary<string, float>();
		static readonly Dictionary<string, float> rawAxes_ = new Dictionary<string, float>();

		// The host's setters.
		public static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed)
			{
				keys_.Add(key);
			}
			else
			{
				keys_.Remove(key);
			}
		}

		public static void SetMouseButton(int button, bool pressed)
		{
			mouse_[button] = pressed;
		}

		public static void SetMousePosition(Vector3 position)
		{
			mousePosition = position;
		}

		public static void SetAxis(string axisName, float value, float rawValue)
		{
			axes_[axisName] = value;
			rawAxes_[axisName] = rawValue;
		}

		internal static void NextFrame()
		{
			keysDown_ = new HashSet<KeyCode>(keys_.Except(lastKeys_));
			keysUp_ = new HashSet<KeyCode>(lastKeys_.Except(keys_));
			lastKeys_ = new HashSet<KeyCode>(keys_);
			for (var i = 0; i < mouse_.Length; i++)
			{
				mouseDown_[i] = mouse_[i] && !lastMouse_[i];
				mouseUp_[i] = !mouse_[i] && lastMouse_[i];
				lastMouse_[i] = mouse_[i];
			}
		}

		internal static void Reset()
		{
			keys_.Clear();
			axes_.Clear();
			rawAxes_.Clear();
			for (var i = 0; i < mouse_.Length; i++)
			{
				mouse_[i] = false;
			}
			NextFrame();
			NextFrame();
			mousePosition = Vector3.zero;
		}

		public static Vector3 mousePosition { get; private set; }
		public static bool mousePresent { get { return true; } }
		public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }
		public static bool anyKey { get { return keys_.Count > 0 || mouse_.Contains(true); } }
		public static bool anyKeyDown { get { return keysDown_.Count > 0 || mouseDown_.Contains(true); } }
		public static string inputString { get { return string.Empty; } }

		public static Vector3 acceleration { get { return Vector3.zero; } }
		public static int accelerationEventCount { get { return 0; } }
		public static AccelerationEvent[] accelerationEvents { get { return new AccelerationEvent[0]; } }
		public static Compass compass { get { return new Compass(); } }
		public static Gyroscope gyro { get { return new Gyroscope(); } }
		public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.Unknown; } }
		public static string compositionString { get { return string.Empty; } }
		public static bool imeIsSelected { get { return false; } }
		public static bool stylusTouchSupported { get { return false; } }
		public static bool touchPressureSupported { get { return false; } }
		public static bool touchSupported { get { return false; } }
		public static int touchCount { get { return 0; } }
		public static Touch[] touches { get { return new Touch[0]; } }

		public static bool backButtonLeavesApp { get; set; }
		public static bool compensateSensors { get; set; }
		public static Vector2 compositionCursorPos { get; set; }
		public static IMECompositionMode imeCompositionMode { get; set; }
		public static bool multiTouchEnabled { get; set; }
		public static bool simulateMouseWithTouches { get; set; } = true;

		/// <summary>
		/// An axis that was never set reads 0 in this stub, while Unity throws an ArgumentException
		/// for an axis that is not set up in its Input Manager.
		/// </summary>
		public static float GetAxis(string axisName) { return axes_.GetValueOrDefault(axisName); }
		public static float GetAxisRaw(string axisName) { return rawAxes_.GetValueOrDefault(axisName); }
		/// <summary>
		/// Every button reads as not pressed here, whatever its name, while Unity reads the buttons
		/// set up in its Input Manager.
		/// </summary>
		public static bool GetButton(string buttonName) { return false; }
		public static bool GetButtonDown(string buttonName) { return false; }
		public static bool GetButtonUp(string buttonName) { return false; }
		public static string[] GetJoystickNames() { return new string[0]; }

		public static bool GetKey(KeyCode key) { return keys_.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return keysDown_.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return keysUp_.Contains(key); }
		public static bool GetMouseButton(int button) { return mouse_[button]; }
		public static bool GetMouseButtonDown(int button) { return mouseDown_[button]; }
		public static bool GetMouseButtonUp(int button) { return mouseUp_[button]; }

		/// <summary>
		/// This does nothing here, while in Unity it sets every axis to zero and releases every
		/// button until the next frame.
		/// </summary>
		public static void ResetInputAxes()
		{
		}
	}
}
