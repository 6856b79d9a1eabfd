/*
 * Exposes Unity's SystemInfo.deviceUniqueIdentifier as a static property.
 */
using UnityEngine;

public static class DeviceID
{
	public static string DeviceIdentifier
	{
		get { return SystemInfo.deviceUniqueIdentifier; }
	}
}
