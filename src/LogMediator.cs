// Hands the game's events on to the remote logger, when there is one.
public static class LogMediator
{
	public static void LogEvent(string category, string action, object value = null)
	{
		if (RemoteLogger.Logger.Instance != null)
		{
			RemoteLogger.Logger.Instance.LogEvent(category, action, value);
		}
	}
}
