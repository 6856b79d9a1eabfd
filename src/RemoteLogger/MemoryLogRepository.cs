/*
 * Keeps log events in a list in memory, each tagged with an increasing index, for the
 * fetch-then-clear cycle the logger runs.
 */
using System;
using System.Collections.Generic;

namespace RemoteLogger {

public sealed class MemoryLogRepository : ILogRepository {

	public void Initialize()
	{
		// A fresh random id on each Initialize, so it does not persist across runs.
		persistentId_ = "inmem:" + Guid.NewGuid().ToString();
		memory_.Clear();
	}

	public void Destroy()
	{
		memory_.Clear();
	}

	public string GetPersistentId()
	{
		return persistentId_;
	}

	public int GetLastIdx()
    {
		// -1 means empty, which the logger treats as no data.
		if (memory_.Count <= 0) {
			return -1;
		}
		MemoryItem item = memory_[memory_.Count - 1];
		return item.idx;
    }

	public void Put(Dictionary<string, object> logData)
	{
		MemoryItem item = new MemoryItem();
		item.idx = nextIdx_++;
		item.data = logData;
		memory_.Add(item);
	}

	public List<Dictionary<string, object> > Fetch(int lastIdx)
	{
		var logDatas = new List<Dictionary<string, object> >();
		for (int i = 0;i < memory_.Count;++i)
		{
			MemoryItem item = memory_[i];
			// Fetch and Clear share the same inclusive bound, so clearing with the fetched bound
			// removes exactly the fetched items and nothing newer.
			if (item.idx <= lastIdx)
			{
				logDatas.Add(item.data);
			}
		}
		return logDatas;
	}

    public void Clear(int lastIdx)
    {
		memory_.RemoveAll((MemoryItem x) => {
			return (x.idx <= lastIdx);
		});
    }

	private sealed class MemoryItem {
		public int idx;
		public Dictionary<string, object> data;
	}
	private readonly List<MemoryItem> memory_ = new List<MemoryItem>();
	/// <summary>
	/// Not reset by Initialize, so indices keep growing.
	/// </summary>
	private int nextIdx_ = 0;
	private string persistentId_;
} // class MemoryLogRepository

} // namespace RemoteLogger
