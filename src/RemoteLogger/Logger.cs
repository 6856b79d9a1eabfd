/*
 * Unity component that records analytics events and uploads them in batches. Awake stores itself
 * as Instance, reads settings from GameConfig, creates the repository, logs a startup event and
 * starts a polling coroutine, so it must run before any LogEvent call. LogEvent tags each event
 * with build, device, time and session fields and stores it locally. TrySubmitLogs only raises a
 * flag that the coroutine picks up; a health check, compression, a size threshold and the upload
 * result then decide whether the stored batch is cleared.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using Backpack;
using MiniJSON;
using System.Security.Cryptography;
using Fenmeto.Security;
using UnityEngine.SceneManagement;

namespace RemoteLogger {

public sealed class Logger : MonoBehaviour {

	// Singleton
	public static Logger Instance { get; private set; }

	/// <summary>
	/// When set, each logged event is also printed to the Unity console.
	/// </summary>
	public bool debugMode = false;

	public string PersistentId {
		get { return persistentId_; }
	}

	public string SessionId {
		get { return sessionId_; }
	}

	private bool UploadEnabled {
		get {
			return gameConfig_.sendMongoLogs;
		}
	}
	/// <summary>
	/// Threshold in kilobytes, compared against the compressed batch rather than the raw JSON.
	/// </summary>
	private int MinUploadSize_kb {
		get {
			return gameConfig_.minMongoLogUploadSize_kb;
		}
	}

	void Awake()
	{
		// The most recently awakened Logger wins; OnDestroy does not clear it.
		Instance = this;

		gameConfig_ = Locator.Resolve<GameConfig>();

		repository_ = LogRepositoryFactory.CreateRepository();
		repository_.Initialize();

		persistentId_ = repository_.GetPersistentId();

		serverUrl_ = gameConfig_.loggerURL;
		// Derived from the device name plus the current UTC time, so it changes on every Awake.
		sessionId_ = MD5Hash.GetMD5Sum(SystemInfo.deviceName + FastDateTime.ToString(DateTime.UtcNow));
		buildName_ = gameConfig_.buildName;
		buildVersion_ = gameConfig_.GetBuildVersion();
		buildNumber_ = gameConfig_.buildNumber;
		isPaidVersion_ = gameConfig_.features.isPremium;
		platform_ = Application.platform.ToString();

		// Events logged while embedUrl_ is still null carry no #embed_url field.
		FindEmbedUrl();
		LogStartup();

		StartCoroutine(ProcessSubmitting());
	}

	void OnDestroy()
	{
		repository_.Destroy();
	}

	private void FindEmbedUrl()
	{
		// Only web builds query the page for its address.
		if (!Application.isWebPlayer 
			&& Application.platform != RuntimePlatform.WebGLPlayer)
		{
			return;
		}
		
		const string format =
			"UnityObject2.instances[0].getUnity().SendMessage('{0}', '_InjectEmbedUrl', document.location.href);";
		string msg = string.Format(format, gameObject.name);
		Application.ExternalEval(msg);
	}

	/// <summary>
	/// Called by name through SendMessage from the page script built above.
	/// </summary>
	private void _InjectEmbedUrl(string url)
	{
		embedUrl_ = url;
	}

	private void LogStartup()
	{
		var logData = new Dictionary<string, object> {
			{"build_name", buildName_},
			{"device_model", SystemInfo.deviceModel},
			{"device_name", SystemInfo.deviceName},
			{"os", SystemInfo.operatingSystem},
			{"language", Application.systemLanguage.ToString()},
			{"platform", platform_}
		};

		LogEvent("system", "startup", logData);
	}

	private void FulfillGeneralInfo(Dictionary<string, object> logData)
	{
		// Add throws on duplicate keys; the '#' prefix keeps these apart from the event's own
		// keys.
		logData.Add("#build_name", buildName_);
		logData.Add("#build_version", buildVersion_);
		logData.Add("#build_number", buildNumber_);
		logData.Add("#device_id", DeviceID.DeviceIdentifier);
		logData.Add("#persistent_id", persistentId_);
		logData.Add("#is_paid", isPaidVersion_);
		logData.Add("#platform", platform_);
		// Seconds since startup, unaffected by time scaling.
		logData.Add("#app_time", Time.unscaledTime);
		logData.Add("#time_utc", FastDateTime.ToString(DateTime.UtcNow));
		logData.Add("#scene", SceneManager.GetActiveScene().name);
		logData.Add("#session_id", sessionId_);
		if (embedUrl_ != null) logData.Add("#embed_url", embedUrl_);
	}

	public void LogEvent(string category, string action, object value = null, string label = null)
	{
        // MEMO: Use "value" for displaying data, put primitive type for visualized analysing type.

		var logData = new Dictionary<string, object>();

		logData["category"] = category;
        logData["action"] = action;

		if (label != null) logData["label"] = label;
		if (value != null) logData["value"] = value;

		FulfillGeneralInfo(logData);

		// Events are only stored here; nothing is sent until TrySubmitLogs triggers an upload.
		repository_.Put(logData);

        if (debugMode)
        {
            Debug.Log(logData.ToPrettyString());
        }
	}

	public void TrySubmitLogs()
	{
		// Several calls before the coroutine's next check collapse into one attempt.
		trySubmit_ = true;
	}

	private IEnumerator ProcessSubmitting()
	{
		while (true)
		{
			if (trySubmit_)
			{
				yield return StartCoroutine(_TrySubmitLogs());
				// Cleared after the attempt ends, so a request raised while it was running does
				// not trigger another one.
				trySubmit_ = false;
			}
			yield return null;
		}
	}

	private IEnumerator _TrySubmitLogs()
	{
		if (!UploadEnabled)
		{
			yield break;
		}

		// check data
		bool hasData = repository_.GetLastIdx() >= 0;
		if (!hasData)
		{
			yield break;
		}

		// check server
		using var healthCheck = CreateRequest("/health", null);
		yield return healthCheck;
		// Any failure ends the attempt quietly, and the logs stay stored for a later
		// TrySubmitLogs.
		if (healthCheck.error != null)
		{
			yield break;
		}

		// fetch
		int repoLastIdx = repository_.GetLastIdx();
		List<Dictionary<string, object>> repoLogs = repository_.Fetch(repoLastIdx);

		// check compressed size
		string json = MiniJSON.Json.Serialize(repoLogs);
		byte[] compressed = CompressUtil.Compress(Encoding.UTF8.GetBytes(json));
		float compressedSize_kb = compressed.Length / 1024f;
		// Example: with a threshold of 10, a 5120-byte payload is 5.0 kb and is not sent, so logs
		// accumulate until a later attempt passes.
		if (compressedSize_kb < MinUploadSize_kb)
		{
			yield break;
		}

		// upload
		using WWW uploadReq = CreateRequest("/upload",
		new Dictionary<string, object> {
			{"logs", compressed}
		});
		yield return uploadReq;

		if (uploadReq.error != null)
		{
			yield break;
		}

		var uploadResult = MiniJSON.Json.Deserialize(uploadReq.text) as Dictionary<string, object>;
		// A missing success key counts as failure, leaving the logs in place.
		bool isSuccess = uploadResult.GetValue<bool>("success", false);

		// cleanup if success
		if (isSuccess)
		{
			repository_.Clear(repoLastIdx);
		}
	}

	WWW CreateRequest(string path, Dictionary<string, object> fields = null)
	{
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("_dummy_", string.Empty); // if empty, form post as no data !
		// Every request, the health check included, carries the persistent id.
		wwwForm.AddField("persistent_id", persistentId_);
		
		if (fields != null)
		{
			foreach (var entry in fields)
			{
				var name = entry.Key;
				var value = entry.Value;
				// Only strings and byte arrays become form fields; other values are dropped.
				if (value is string)
				{
					wwwForm.AddField(name, (string)value);
				}
				else if (value is byte[])
				{
					wwwForm.AddBinaryData(name, (byte[])value);
				}
			}
		}
		
		// The path is appended to loggerURL by plain concatenation.
		WWW ret = new WWW(serverUrl_ + path, wwwForm);
		return ret;
	}

	private ILogRepository repository_;

	private string persistentId_;

	private string serverUrl_;
	private string embedUrl_;

	private string buildName_;
	private string buildVersion_;
	private string buildNumber_;
	private bool isPaidVersion_;
	private string platform_;

	private GameConfig gameConfig_;
	/// <summary>
	/// Value before Awake assigns the session id.
	/// </summary>
	private string sessionId_ = "*";
	private bool trySubmit_ = false;
} // class Logger

} // namespace RemoteLogger
