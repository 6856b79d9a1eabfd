using UnityEngine;
using Fenmeto.Security;

namespace RemoteLogger {
// Provides ILogRepository implementation.
public static class LogRepositoryFactory {

	/// <summary>
	/// Callers depend only on ILogRepository. This always returns the SQLite-backed repository.
	/// </summary>
	public static ILogRepository CreateRepository()
	{
		return new SQLiteLogRepository();
	}
} // class LogRepositoryFactory

} // namespace RemoteLogger
