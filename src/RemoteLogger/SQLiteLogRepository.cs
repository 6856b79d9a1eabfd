/*
 * Stores log entries as JSON text in a SQLite file under the persistent data path. Initialize
 * opens the connection, creates the store and logs tables when missing, loads or creates a
 * persistent id and starts a background thread. Put only queues an entry; the thread writes queued
 * entries every 100 ms and trims the table to the newest MAX_LOG_COUNT rows. Readers use
 * GetLastIdx, Fetch and Clear with an idx bound. Every database access runs under sqlLock_, and
 * the NoLock helpers expect the caller to hold it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Threading;
using Mono.Data.Sqlite;
using System.Data;
using MiniJSON;

namespace RemoteLogger
{
	public sealed class SQLiteLogRepository : ILogRepository
	{
		/// <summary>
		/// Older rows are deleted after each insert; e.g. with 3000 and rows idx 1 to 3000 present,
		/// inserting idx 3001 removes idx 1.
		/// </summary>
		public static int MAX_LOG_COUNT					= 3000;

		private readonly object sqlLock_					= new object();
		private IDbConnection dbConnection_;

		private string persistentId_;

		private readonly Queue<Dictionary<string, object>> insertLogQueue_ = new Queue<Dictionary<string, object>>();
		private Thread insertLogWorker_;
		/// <summary>
		/// Volatile so the worker thread sees the stop request from Destroy without taking a lock.
		/// </summary>
		private volatile bool stopInsertLogWorker_;

		public SQLiteLogRepository()
		{
		}

		public void Initialize()
		{
			this.OpenConnection();
			this.CreateKeyValueStoreIfNotExists();
			this.CreateLogsTableIfNotExists();

			this.persistentId_ = this.FetchPersistentId();

			this.insertLogWorker_ = new Thread(this.Worker_InsertLog);
			this.insertLogWorker_.Start();
		}

		public void Destroy()
		{
			// Requires a prior Initialize. The worker keeps looping while the queue is non-empty,
			// so Join returns only after every queued entry has been written.
			this.stopInsertLogWorker_ = true;
			this.insertLogWorker_.Join();
			this.insertLogWorker_ = null;

			if (this.dbConnection_ != null) {
				this.dbConnection_.Close();
			}
			this.dbConnection_ = null;
		}

		private void OpenConnection()
		{
			string connectionString = "URI=file:" + Application.persistentDataPath + "/" + "logs.db";
			lock (this.sqlLock_) {
				this.dbConnection_ = new SqliteConnection(connectionString);
				this.dbConnection_.Open();
			}
		}

		private void Worker_InsertLog()
		{
			// The sleep batches writes, so entries put within the same 100 ms are written in one
			// pass.
			while (!this.stopInsertLogWorker_ || this.insertLogQueue_.Count > 0) {
				Thread.Sleep(100);
				// The queue lock is held for the whole batch, so Put calls on other threads wait
				// until it has been written.
				lock(this.insertLogQueue_) {
					if (this.insertLogQueue_.Count <= 0) {
						continue;
					}

					while (this.insertLogQueue_.Count > 0) {
						Dictionary<string, object> logData = this.insertLogQueue_.Dequeue();
						var serialized = MiniJSON.Json.Serialize(logData);
						lock(this.sqlLock_) {
							this.ExecuteQueryNoLock("INSERT INTO logs (data) VALUES (?);", serialized);
							// Runs in the same locked step as the insert and keeps only the
							// MAX_LOG_COUNT highest idx values.
							this.ExecuteQueryNoLock("DELETE FROM logs WHERE idx NOT IN (SELECT idx FROM logs ORDER BY idx DESC LIMIT ?);", MAX_LOG_COUNT);
						}
					}
				}
			}
		}

		public string GetPersistentId()
		{
			return this.persistentId_;
		}

		public int GetLastIdx()
		{
			// -1 means the table is empty; AUTOINCREMENT idx values start at 1, so Fetch(-1) and
			// Clear(-1) match no rows.
			int lastIdx = -1;
			lock (this.sqlLock_) {
				using (var command = this.CreateCommandNoLock("SELECT idx FROM logs ORDER BY idx DESC LIMIT 1;")) {
					using (var reader = command.ExecuteReader()) {
						if (reader.Read()) {
							lastIdx = reader.GetInt32(0);
						}
					}
				}
			}

			return lastIdx;
		}

		public void Put(Dictionary<string, object> logData)
		{
			lock (this.insertLogQueue_) {
				this.insertLogQueue_.Enqueue(logData);
			}
		}

		/// <summary>
		/// Each entry is deserialized and gets its idx under "__idx". Rows inserted after a
		/// GetLastIdx call get a higher idx, so passing that same bound to Fetch and then Clear
		/// leaves them in place.
		/// </summary>
		public List<Dictionary<string, object>> Fetch(int lastIdx)
		{
			List<Dictionary<string, object>> fetchList = new List<Dictionary<string, object>>();

			lock (this.sqlLock_) {
				using (var command = this.CreateCommandNoLock("SELECT idx, data FROM logs WHERE idx <= ?", lastIdx)) {
					using (var reader = command.ExecuteReader()) {
						while (reader.Read()) {
							var idx = reader.GetInt32(0);
							var serialized = reader.GetString(1);
							var logData = Json.Deserialize(serialized) as Dictionary<string, object>;
						    logData["__idx"] = idx;

							fetchList.Add(logData);
						}
					}
				}
			}

			return fetchList;
		}

		public void Clear(int lastIdx)
		{
			lock (this.sqlLock_) {
				this.ExecuteQueryNoLock("DELETE FROM logs WHERE idx <= ?", lastIdx);
			}
		}

		private string FetchPersistentId()
		{
			lock (this.sqlLock_) {
				string persistentId = null;
				// Reads the id saved by an earlier run. Otherwise a new GUID is stored, so the
				// value stays the same across launches while the database file remains.
				using (var command = this.CreateCommandNoLock("SELECT value FROM store WHERE [key] = ?;", "persistent_id")) {
					using (var reader = command.ExecuteReader()) {
						if (reader.Read()) {
							persistentId = reader.GetString(0);
						}
					}
				}
				if (persistentId != null) {
					return persistentId;
				}

				persistentId = Guid.NewGuid().ToString();
				using (var insertCommand = this.CreateCommandNoLock("INSERT INTO store ([key], value) VALUES (?, ?);", "persistent_id", persistentId)) {
					insertCommand.ExecuteNonQuery();
				}
				return persistentId;
			}
		}

		private void CreateKeyValueStoreIfNotExists()
		{
			if (this.CheckTableExists("store")) {
				return;
			}

			lock (this.sqlLock_) {
				string sql = "" +
				"CREATE TABLE store ( " +
				"[key] STRING PRIMARY KEY UNIQUE, " +
				"value TEXT " +
				");";

				using(var command = this.CreateCommandNoLock(sql)) {
					var result = command.ExecuteNonQuery();
					Debug.LogFormat("KeyValue Store Created: {0}", result);
				}
			}
		}

		private void CreateLogsTableIfNotExists()
		{
			if (this.CheckTableExists("logs")) {
				return;
			}

			Debug.LogFormat("Creating 'logs' table");
			lock (this.sqlLock_) {
				string sql = "" +
				"CREATE TABLE logs ( " +
				"idx INTEGER PRIMARY KEY ASC AUTOINCREMENT UNIQUE NOT NULL, " +
				"data TEXT " +
				");";

				using(var command = this.CreateCommandNoLock(sql)) {
					var result = command.ExecuteNonQuery();
					Debug.LogFormat("Logs Table Created: {0}", result);
				}
			}
		}

		private bool CheckTableExists(string tableName)
		{
			var tableExists = false;
			lock (this.sqlLock_) {
				// COUNT(*) always yields exactly one row, so the single Read needs no check.
				using (var command = this.CreateCommandNoLock("SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=?;", tableName)) {
					using (var reader = command.ExecuteReader()) {
						reader.Read();
						var count = reader.GetInt32(0);
						tableExists = count > 0;
					}
				}
			}
			return tableExists;
		}

		private void ExecuteQueryNoLock(string query, params object[] parameters)
		{
			using (var command = this.CreateCommandNoLock(query, parameters)) {
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Binds the values in order to the positional ? placeholders. Nothing is locked here.
		/// </summary>
		private IDbCommand CreateCommandNoLock(string query, params object[] parameters)
		{
			var command = this.dbConnection_.CreateCommand();
			command.CommandText = query;
			for (var i = 0; i < parameters.Length; i += 1) {
				var parameter = new SqliteParameter();
				parameter.Value = parameters[i];
				command.Parameters.Add(parameter);
			}
			return command;
		}
	}
}
