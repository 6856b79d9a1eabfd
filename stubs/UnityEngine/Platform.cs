// Stand-in for the Unity engine (the host): Screen, Application, SystemInfo, Debug (to the standard error,
// as Unity writes to its log) and the active scene.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		IPhonePlayer = 8,
		LinuxPlayer = 13,
		WebGLPlayer = 17
	}

	public enum SystemLanguage
	{
		English = 10
	}

	public static class Screen
	{
		/// <summary>
		/// These are always 1280 by 720 here, while Unity gives the size of the actual window or
		/// screen.
		/// </summary>
		public static int width
		{
			get { return 1280; }
		}

		public static int height
		{
			get { return 720; }
		}
	}

	public static class Application
	{
		public static string persistentDataPath
		{
			get { return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Fenmeto")).FullName; }
		}

		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.LinuxPlayer; }
		}

		public static bool isWebPlayer
		{
			get { return false; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static SystemLanguage systemLanguage
		{
			get { return SystemLanguage.English; }
		}

		// Only a web player page could evaluate script; there is none.
		public static void ExternalEval(string script)
		{
		}
	}

	public static class SystemInfo
	{
		public static string deviceName
		{
			get { return Environment.MachineName; }
		}

		public static string deviceModel
		{
			get { return RuntimeInformation.OSArchitecture + " PC"; }
		}

		public static string operatingSystem
		{
			get { return RuntimeInformation.OSDescription; }
		}

		public static string deviceUniqueIdentifier
		{
			// This is the machine name and user name joined, not a hardware-based id as in Unity.
			get { return Environment.MachineName + "-" + Environment.UserName; }
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.Error.WriteLine(message);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Console.Error.WriteLine(format, args);
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		public static Scene GetActiveScene()
		{
			return new Scene { name = "Main" };
		}
	}
}
