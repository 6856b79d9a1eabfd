using System.Collections.Generic;

namespace RemoteLogger {

// Where the logger keeps its events until the server has them.
public interface ILogRepository {
	void Initialize();
	void Destroy();
	string GetPersistentId();
	// Index of the newest event, -1 when there is none.
	int GetLastIdx();
	void Put(Dictionary<string, object> logData);
	// Every event up to lastIdx.
	List<Dictionary<string, object> > Fetch(int lastIdx);
	// Removes every event up to lastIdx.
	void Clear(int lastIdx);
} // interface ILogRepository

} // namespace RemoteLogger
