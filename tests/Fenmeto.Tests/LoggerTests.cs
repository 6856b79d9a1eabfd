/*
 * Runs a separate log server process on a free loopback port, points a GameConfig at it, and
 * checks which events land in the file that server writes. LogServer owns the process and its temp
 * file, and Events parses that file one JSON object per line. LoadLogger registers the config
 * before waking the logger, and Submit asks for an upload and then steps frames so the request can
 * finish. A second test checks the index contract of the in-memory repository.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Backpack;
using RemoteLogger;
using UnityEngine;
using Xunit;

public class LoggerTests : SceneTest
{
	// The log server from stubs/, on a free loopback port.
	public sealed class LogServer : IDisposable
	{
		readonly Process process_;
		public readonly string url;
		/// <summary>
		/// GetTempFileName creates the file empty, so its length stays 0 until the server writes an
		/// event.
		/// </summary>
		public readonly string file = Path.GetTempFileName();

		public LogServer()
		{
			// Port 0 lets the OS pick a free port, and the listener is stopped at once so the
			// server process can bind that port itself.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			url = "http://127.0.0.1:" + port;
			process_ = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "LogServer.dll")}\" {port} \"{file}\"") { RedirectStandardOutput = true });
			// Waits for the first line the server prints, then polls /health up to 50 times at 100
			// ms, about five seconds, until a request succeeds.
			process_.StandardOutput.ReadLine();
			for (var i = 0; i < 50 && new WWW(url + "/health").error != null; i++)
			{
				Thread.Sleep(100);
			}
		}

		public List<Dictionary<string, object>> Events()
		{
			return File.ReadAllLines(file).Select(line => (Dictionary<string, object>)MiniJSON.Json.Deserialize(line)).ToList();
		}

		public void Dispose()
		{
			process_.Kill();
			// Waiting for exit ensures the process is gone before the next test starts its own
			// server.
			process_.WaitForExit();
		}
	}

	static RemoteLogger.Logger LoadLogger(GameConfig config)
	{
		Locator.Register(config);
		var logger = Load(Create("logger").AddComponent<RemoteLogger.Logger>());
		Thread.Sleep(250);
		return logger;
	}

	static void Submit(RemoteLogger.Logger logger)
	{
		logger.TrySubmitLogs();
		// Four frames give the upload request time to complete before the test reads the file.
		Frames(4);
	}

	[Fact]
	public void LoggerStoresEventsAndUploadsThemWhenTheServerTakesThem()
	{
		using (var server = new LogServer())
		{
			var config = ScriptableObject.CreateInstance<GameConfig>();
			config.loggerURL = server.url;
			config.buildName = "test-build";
			// sendMongoLogs is still unset here, so the test expects nothing uploaded even with no
			// minimum size.
			config.minMongoLogUploadSize_kb = 0;
			var logger = LoadLogger(config);
			logger.LogEvent("shop", "buy", 3, "gem");
			Thread.Sleep(250);
			Submit(logger);
			Assert.Equal(0, new FileInfo(server.file).Length);

			config.sendMongoLogs = true;
			// Uploads are on now, but the few stored events are far below 1000 kB, so nothing is
			// sent yet.
			config.minMongoLogUploadSize_kb = 1000;
			Submit(logger);
			Assert.Equal(0, new FileInfo(server.file).Length);

			config.minMongoLogUploadSize_kb = 0;
			Submit(logger);
			var events = server.Events();
			// Matching on session id picks out this logger's event, so events from other sessions
			// in the file cannot match.
			var buy = events.Single(e => (string)e["action"] == "buy" && (string)e["#session_id"] == logger.SessionId);
			// MiniJSON reads whole numbers as Int64, which is why the value is 3L.
			Assert.Equal(new object[] { "shop", 3L, "gem", "test-build", logger.PersistentId, logger.SessionId, "Main" },
				new[] { "category", "value", "label", "#build_name", "#persistent_id", "#session_id", "#scene" }.Select(k => buy[k]));
			Assert.Contains(events, e => (string)e["action"] == "startup");
			Submit(logger);
			// Submitting again adds no lines, so events that were uploaded must have been removed
			// from storage.
			Assert.Equal(events.Count, server.Events().Count);

			var persistentId = logger.PersistentId;
			UnityEngine.Object.Destroy(logger.gameObject);
			// The upload to this address is expected to fail, so the new session's startup event
			// stays stored.
			config.loggerURL = "http://127.0.0.1:9";
			logger = LoadLogger(config);
			Assert.Equal(persistentId, logger.PersistentId);
			Submit(logger);
			config.loggerURL = server.url;
			UnityEngine.Object.Destroy(logger.gameObject);
			Submit(LoadLogger(config));
			// The extra two are the startup events of the session that could not upload and of the
			// last session, both sent once the URL works again.
			Assert.Equal(events.Count + 2, server.Events().Count);
		}
	}

	[Fact]
	public void MemoryRepositoryKeepsTheContract()
	{
		ILogRepository repository = new MemoryLogRepository();
		repository.Initialize();
		// An empty repository reports -1 as its last index.
		Assert.Equal(-1, repository.GetLastIdx());
		for (var i = 0; i < 3; i++)
		{
			repository.Put(new Dictionary<string, object> { { "n", i } });
		}
		Assert.Equal(2, repository.GetLastIdx());
		Assert.Equal(new object[] { 0, 1 }, repository.Fetch(1).Select(e => e["n"]));
		// Fetch(1) returns indexes 0 and 1, and Clear(1) drops them, so Fetch(2) then returns only
		// the entry at index 2.
		repository.Clear(1);
		Assert.Equal(new object[] { 2 }, repository.Fetch(2).Select(e => e["n"]));
		Assert.StartsWith("inmem:", repository.GetPersistentId());
	}
}
