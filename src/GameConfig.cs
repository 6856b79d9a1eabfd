using System;
using Backpack;
using UnityEngine;

// The game's settings, loaded from its settings asset and registered with the Locator.
public class GameConfig : ScriptableObject
{
	[Serializable]
	public class Features
	{
		public bool isPremium;
	}

	public string buildName;
	public string buildVersion;
	public string buildNumber;
	public Features features = new Features();

	public string loggerURL;
	public bool sendMongoLogs;
	public int minMongoLogUploadSize_kb;

	public bool useVirtualInput;

	public static GameConfig Default
	{
		get { return Locator.Resolve<GameConfig>(); }
	}

	public string GetBuildVersion()
	{
		return buildVersion;
	}
}
