// Stand-in for the remote log server: GET or POST /health answers 200; POST /upload takes the form
// fields persistent_id and logs (a gzip-compressed UTF-8 JSON array of events), appends each event as
// a JSON line to the file named on the command line, and answers {"success": true}, or
// {"success": false} for logs it cannot read. Usage: LogServer <port> [file]; it listens on 127.0.0.1.
using System;
using System.IO;
using System.IO.Compression;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

var port = args[0];
var logFile = Path.GetFullPath(args.Length > 1 ? args[1] : "logs.jsonl");
var builder = WebApplication.CreateSlimBuilder();
builder.WebHost.UseUrls("http://127.0.0.1:" + port);
builder.Logging.ClearProviders();
var app = builder.Build();
var fileLock = new object();

app.MapMethods("/health", new[] { "GET", "POST" }, () => Results.Ok());
app.MapPost("/upload", async (HttpRequest request) =>
{
	var form = await request.ReadFormAsync();
	try
	{
		using var logs = new MemoryStream();
		await using (var gzip = new GZipStream(form.Files["logs"].OpenReadStream(), CompressionMode.Decompress))
		{
			await gzip.CopyToAsync(logs);
		}
		using var events = JsonDocument.Parse(logs.ToArray());
		lock (fileLock)
		{
			foreach (var e in events.RootElement.EnumerateArray())
			{
				File.AppendAllText(logFile, e.GetRawText() + "\n");
			}
		}
		Console.WriteLine("{0}: {1} events", form["persistent_id"], events.RootElement.GetArrayLength());
		return Results.Json(new { success = true });
	}
	catch (Exception e) when (e is InvalidDataException || e is JsonException || e is InvalidOperationException || e is NullReferenceException)
	{
		return Results.Json(new { success = false });
	}
});

app.Start();
Console.WriteLine("Log server on http://127.0.0.1:{0}, appending events to {1}", port, logFile);
app.WaitForShutdown();
