// The example plays the host's part: it builds a scene in code as Unity would load it, steps frames,
// and prints one line per job with what the project's code computed.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Program
{
	public class Item : Record
	{
		public int count;
	}

	public class Profile : Record
	{
		public int level;
		public string nickname;
		public DateTime joined;
		public int[] scores;
		public readonly StrRecordCollection<Item> items = new StrRecordCollection<Item>();
	}

	class Wallet : SingletonPublisher<Wallet>
	{
	}

	// The game's own popup.
	public class RewardPopup : Popup<RewardPopup, DefaultPopupProp>
	{
	}

	// Optional arguments: the URL of a running log server and the file it appends to;
	// without them the example starts the log server from stubs/ itself.
	public static void Main(string[] args)
	{
		EncryptedValues();
		Records();
		ChangeNotification();
		WeightedRandom();
		PatternMesh();
		ShaderProperties();
		Layout();
		LayerSorting();
		Spline();
		Lifetime();
		Sound();
		Flip();
		Text();
		RemoteLogging(args);
		InputPlayback();
		Popups();
		ProfilePictures();
		Engine.Clear();
	}

	// A GameObject that wakes on Load, after its fields are set, as Unity loads a scene.
	static GameObject Create(string name, Transform parent = null)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		go.transform.SetParent(parent, false);
		return go;
	}

	static T Load<T>(T component) where T : Component
	{
		component.gameObject.SetActive(true);
		return component;
	}

	static string Join<T>(IEnumerable<T> items)
	{
		return string.Join(", ", items);
	}

	static void EncryptedValues()
	{
		var coins = new SafeInt(100);
		coins.Value = 250;
		var loaded = new SafeInt(0);
		loaded.LoadOverwrite(coins.Dump());
		var dump = new SafeString("hero").Dump();
		dump["sValue"] = "AAAA" + dump["sValue"];
		var tampered = new SafeString("initial");
		tampered.LoadOverwrite(dump);
		Console.WriteLine("1. Encrypted values: SafeInt 250 dumped as '{0}...', loaded back as {1}; a tampered SafeString reads '{2}'",
			((string)coins.Dump()["sValue"]).Substring(0, 8), loaded.Value, tampered.Value);
	}

	static void Records()
	{
		var saved = new Profile { level = 5, nickname = "ann", joined = new DateTime(2026, 3, 1, 0, 0, 0, DateTimeKind.Utc), scores = new[] { 10, 20 } };
		saved.items.GetOrCreate("gem").count = 3;
		saved.items.GetOrCreate("key").count = 1;
		var profile = new Profile();
		var changes = 0;
		profile.Listen(() => changes++);
		profile.LoadOverwrite(saved.Dump());
		var loadedLevel = profile.level;
		profile.SetMergeStrategy("level", v => (int)v >= profile.level);
		saved.level = 2;
		saved.items["gem"].count = 9;
		profile.Merge(saved.Dump());
		var rev = profile.Revision;
		profile.items["key"].count = 2;
		profile.items["key"].MarkDirty();
		var changed = (Dictionary<string, object>)profile.DumpChanges(rev)["items"];
		Console.WriteLine("2. Records: loaded {0} lv{1} joined {2:yyyy-MM-dd} scores [{3}]; merge of lv2 refused (lv{4}), gem {5}; changes since rev {6}: items [{7}]; {8} changes heard",
			profile.nickname, loadedLevel, profile.joined, string.Join(",", profile.scores), profile.level, profile.items["gem"].count,
			rev, string.Join(",", changed.Keys.Where(k => !k.StartsWith("@@"))), changes);
	}

	static void ChangeNotification()
	{
		var hp = new ReactiveValue<int>(10);
		var seen = new List<int>();
		hp.Pipe(seen.Add);
		hp.Value = 10;
		hp.Value = 7;
		hp.Value = 3;
		var sources = new List<string>();
		Wallet.instance.AddChangeListener((string source) => sources.Add(source ?? "none"));
		Wallet.instance.NotifyChange("shop");
		Wallet.instance.NotifyChange();
		Console.WriteLine("3. Change notification: ReactiveValue emitted [{0}]; SingletonPublisher heard [{1}]",
			string.Join(",", seen), string.Join(",", sources));
	}

	static void WeightedRandom()
	{
		var weights = new[] { 2f, 0f, 6f };
		var counts = new int[weights.Length];
		for (var n = 0; n < 8000; n++)
		{
			counts[RandomUtility.SelectIndex(weights)]++;
		}
		Console.WriteLine("4. RandomUtility.SelectIndex over weights [2,0,6], 8000 draws: [{0}]; all-zero weights give {1}",
			string.Join(",", counts), RandomUtility.SelectIndex(new[] { 0f, 0f }));
	}

	static void PatternMesh()
	{
		var pattern = Create("Floor").AddComponent<PatternRenderer>();
		pattern.repeat = new Vector2(2.5f, 2f);
		pattern.tileSize = new Vector2(1f, 1f);
		Load(pattern);
		var mesh = pattern.GetComponent<MeshFilter>().sharedMesh;
		var line = string.Format("5. Pattern mesh: 2.5 x 2 tiles of 1 x 1 -> {0} vertices, {1} triangles, size {2}, last tile uv.x {3}",
			mesh.vertices.Length, mesh.triangles.Length / 3, mesh.bounds.size, mesh.uv[mesh.uv.Length - 1].x);
		pattern.repeat = new Vector2(4f, 1f);
		pattern.UpdateMesh();
		var points = new List<Vector3> { Vector3.zero, new Vector3(0.05f, 0f, 0f) };
		QuadManipulation.WeldVertices(ref points);
		var texture = ScriptableObject.CreateInstance<ScalableTexture>();
		texture.textureWidth = 256;
		texture.textureHeight = 128;
		Console.WriteLine("{0}; after UpdateMesh at 4 x 1: {1} vertices; welded {2}; MeshTextureScale {3}",
			line, mesh.vertices.Length, Join(points), texture.MeshTextureScale);
	}

	static void ShaderProperties()
	{
		var shader = Shader.Find("Sprites/Default");
		var go = Create("HealthBar");
		var renderer = go.AddComponent<MeshRenderer>();
		var gauge = go.AddComponent<RendererGauge>();
		gauge.progress = 0.8f;
		var cutoff = go.AddComponent<RendererCutoff>();
		cutoff.cutoff = 0.4f;
		var selector = go.AddComponent<MaterialSelector>();
		selector.materials = new[] { new Material(shader) { name = "full" }, new Material(shader) { name = "empty" } };
		Load(gauge);
		gauge.progress = 0.3f;
		Engine.Step(0.02f);
		selector.SetImage(1);
		selector.SetImage(5);
		var block = new MaterialPropertyBlock();
		renderer.GetPropertyBlock(block);
		var setter = Create("Rock");
		var setterRenderer = setter.AddComponent<MeshRenderer>();
		var setterComponent = setter.AddComponent<MaterialSetter>();
		typeof(MaterialSetter).GetField("materialOnAwake", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(setterComponent, new Material(shader) { name = "rock" });
		Load(setterComponent);
		var tint = new GameObject("Tint").AddComponent<MaterialColorRenderer>();
		tint.material = new Material(shader);
		tint.OnColorUpdate(new Color(1f, 0.5f, 0f));
		var icon = Create("Icon").AddComponent<PlatformSpriteSelector>();
		icon.android = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.one * 0.5f);
		icon.android.name = "android_icon";
		Load(icon);
		Console.WriteLine("6. Shader properties: _Progress {0}, _Cutoff {1}; material '{2}' after SetImage(1) and (5); MaterialSetter '{3}' shadows {4}; tint {5}; sprite '{6}'",
			block.GetFloat(Shader.PropertyToID("_Progress")), block.GetFloat(Shader.PropertyToID("_Cutoff")), renderer.sharedMaterial.name,
			setterRenderer.sharedMaterial.name, setterRenderer.shadowCastingMode, tint.material.color, icon.GetComponent<SpriteRenderer>().sprite.name);
	}

	static void Layout()
	{
		var grid = Create("Inventory").AddComponent<GridLayout>();
		for (var i = 0; i < 6; i++)
		{
			Create("Slot" + i, grid.transform);
		}
		grid.cols = 3;
		grid.rows = 2;
		grid.padding = new Vector2(1.5f, 1f);
		grid.alterLines = true;
		Load(grid).DoEditorAction();
		var slots = Enumerable.Range(0, 6).Select(i => (Vector2)grid.transform.GetChild(i).localPosition);
		var panel = Create("Panel").AddComponent<SpriteRenderer>();
		panel.sprite = Sprite.Create(new Texture2D(300, 100), new Rect(0, 0, 300, 100), Vector2.one * 0.5f);
		panel.transform.position = new Vector3(2f, 1f, 0f);
		var badge = Create("Badge").AddComponent<RendererAnchor>();
		badge.target = panel;
		badge.anchorType = RendererAnchorType.RIGHT;
		badge.addPosition = new Vector3(0.2f, 0f, 0f);
		var label = Create("Label", panel.transform).AddComponent<RendererAligner>();
		label.gameObject.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(120, 40), new Rect(0, 0, 120, 40), Vector2.one * 0.5f);
		Load(panel);
		Load(badge);
		Load(label);
		Engine.Step(0.02f);
		Console.WriteLine("7. Layout: grid {0}; badge anchored at {1}; aligned label at local {2}",
			Join(slots), badge.transform.position, label.transform.localPosition);
	}

	static void LayerSorting()
	{
		var camera = Create("Main Camera").AddComponent<RenderLayerSorter>();
		camera.transform.position = new Vector3(0f, 10f, -10f);
		Load(camera);
		var names = new[] { "Tree", "Player", "House", "Rock" };
		var depths = new[] { 4f, 1f, 9f, -3f };
		var renderers = new List<SpriteRenderer>();
		for (var i = 0; i < names.Length; i++)
		{
			var go = Create(names[i]);
			go.transform.position = new Vector3(i, 0f, depths[i]);
			renderers.Add(go.AddComponent<SpriteRenderer>());
			Load(go.AddComponent<RenderLayerSortable>());
		}
		Engine.Step(0.02f);
		var first = Join(renderers.Select(r => r.name + "=" + r.sortingOrder));
		renderers[1].transform.position = new Vector3(1f, 0f, 12f);
		Engine.Step(0.02f);
		Console.WriteLine("8. Layer sorting: {0}; after Player walks to z 12: {1}", first, Join(renderers.Select(r => r.name + "=" + r.sortingOrder)));
	}

	static void Spline()
	{
		var root = new GameObject("Track");
		root.transform.position = new Vector3(0f, 0f, 5f);
		var path = Create("Path", root.transform).AddComponent<SplinePath>();
		for (var i = 0; i < 16; i++)
		{
			Create("Point" + i, path.transform).transform.localPosition = new Vector3(i, (float)Math.Sin(i * 0.5f), 0f);
		}
		Load(path);
		Engine.Step(0.02f);
		path.Test();
		Console.WriteLine("9. Spline path: 16 points; world position at 0, 0.5, 1: {0}; progress of Point2 {1:F3}, Point8 {2:F3}",
			Join(new[] { 0f, 0.5f, 1f }.Select(path.ComputeWorldPosition)), path.ComputeProgressOf(path.transform.GetChild(2)), path.ComputeProgressOf(path.transform.GetChild(8)));
	}

	class AudioManager : SingletonBehaviour<AudioManager>
	{
		public static string events = "";

		protected override void OnInit()
		{
			events += "init ";
		}

		protected override void OnFinalize()
		{
			events += "finalize";
		}
	}

	static void Lifetime()
	{
		var first = Create("Managers").AddComponent<PermanentObject>();
		first.permanentKey = "managers";
		Load(first);
		var second = Create("Managers (second scene)").AddComponent<PermanentObject>();
		second.permanentKey = "managers";
		Load(second);
		var manager = Load(Create("Audio").AddComponent<AudioManager>());
		var found = AudioManager.instance == manager;
		UnityEngine.Object.Destroy(manager.gameObject);
		Console.WriteLine("10. Object lifetime: first 'managers' alive {0}, second alive {1}; singleton found {2}, {3}; instance after destroy: {4}",
			first != null, second != null, found, AudioManager.events.Trim(), AudioManager.instance == null ? "null" : "kept");
	}

	static void Sound()
	{
		var collection = Create("Sounds").AddComponent<SoundCollection>();
		collection.sounds = new[]
		{
			new SoundPack { name = "coin", clips = new[] { new SoundInfo { clip = AudioClip.Create("coin", 11025, 1, 44100, false), defaultVolume = 0.7f } } },
			new SoundPack { name = "field", clips = new[] { new SoundInfo { clip = AudioClip.Create("field", 44100 * 60, 2, 44100, false), defaultVolume = 0.6f } } },
			new SoundPack { name = "battle", clips = new[] { new SoundInfo { clip = AudioClip.Create("battle", 44100 * 60, 2, 44100, false) } } }
		};
		Load(collection);
		var player = Create("SoundPlayer").AddComponent<SoundPlayer>();
		player.soundCollection = collection;
		player.playerCount = 2;
		Load(player);
		var coin = SoundPlayer.PlayAndGetSource("coin");
		var loop = SoundPlayer.PlayAndGetSource("coin", 0.2f, 1f, true);
		var full = SoundPlayer.PlayAndGetSource("coin").GetType().Name;
		Engine.Step(0.3f);
		var after = string.Format("{0}/{1}", coin.IsPlaying, loop.IsPlaying);
		player.StopAll();
		Console.WriteLine("11. Sound effects: coin (0.25 s) and a looped coin playing; a third with 2 sources gives {0}; after 0.3 s playing {1}; after StopAll {2}; unknown name gives {3}",
			full, after, loop.IsPlaying, SoundPlayer.PlayAndGetSource("missing").GetType().Name);

		var bgm = Create("BGM").AddComponent<BGMPlayer>();
		bgm.soundCollection = collection;
		bgm.crossFadeTime = 2f;
		Load(bgm);
		bgm.Play("field");
		Engine.Step(3f);
		bgm.Play("battle", 0.9f);
		var volumes = new List<string>();
		var playingSource = typeof(BGMPlayer).GetField("playingAudioSource_", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		for (var i = 0; i < 5; i++)
		{
			Engine.Step(0.5f);
			volumes.Add(((AudioSource)playingSource.GetValue(bgm)).volume.ToString("F2"));
		}
		var playing = bgm.PlayingBGMName;
		bgm.Stop();
		var stopped = bgm.PlayingBGMName ?? "nothing";
		bgm.ReplayLast();
		Console.WriteLine("12. Music: field then battle cross-fading over 2 s, battle volume every 0.5 s [{0}]; playing {1}; after Stop {2}; ReplayLast plays {3}",
			string.Join(", ", volumes), playing, stopped, bgm.PlayingBGMName);
	}

	static void Flip()
	{
		var flip = Create("Menu").AddComponent<PositionFlip>();
		flip.transform.localPosition = new Vector3(0f, 3f, 0f);
		flip.duration = 0.5f;
		flip.deltaLocalPos = new Vector3(0f, 4f, 0f);
		Load(flip).Hide();
		var heights = new List<string>();
		for (var i = 0; i < 6; i++)
		{
			Engine.Step(0.1f);
			heights.Add(flip.transform.localPosition.y.ToString("F2"));
		}
		flip.Show();
		Engine.Step(0.1f);
		var shown = flip.transform.localPosition.y;
		flip.Hide(false);
		Engine.Step(0.5f);
		Console.WriteLine("13. Position flip: Hide() over 0.5 s, y every 0.1 s [{0}]; Show() then at once Hide(false): y {1:F2} -> {2:F2}",
			string.Join(", ", heights), shown, flip.transform.localPosition.y);
	}

	static void Text()
	{
		var font = new Font("Arial");
		var title = Create("Title").AddComponent<PTextMesh>();
		title.Font = font;
		title.Text = "Stage 1";
		title.CharacterSize = 0.5f;
		Load(title);
		var mesh = title.GetComponent<MeshFilter>().sharedMesh;
		var first = string.Format("{0} vertices, size {1}", mesh.vertices.Length, mesh.bounds.size);
		title.Text = "Stage 1\nclear [icon:0]";
		var iconMaterial = typeof(PTextMesh).GetField("iconMaterial", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		iconMaterial.SetValue(title, new Material(Shader.Find("Sprites/Default")) { name = "icons" });
		Engine.Step(0.02f);
		Console.WriteLine("14. Text mesh: 'Stage 1' at size 0.5 -> {0}; after 'Stage 1\\nclear [icon:0]' and a frame: {1} vertices, size {2}, materials [{3}]",
			first, mesh.vertices.Length, mesh.bounds.size, Join(title.GetComponent<MeshRenderer>().sharedMaterials.Select(m => m.name)));

		var go = Create("Score");
		go.AddComponent<NumberText>();
		go.GetComponent<PTextMesh>().Font = font;
		var score = Load(go.GetComponent<NumberText>());
		score.Number = 120;
		var shown = new List<string> { go.GetComponent<PTextMesh>().Text };
		score.SetNumber(200);
		for (var i = 0; i < 5; i++)
		{
			Engine.Step(0.2f);
			shown.Add(go.GetComponent<PTextMesh>().Text);
		}
		Console.WriteLine("15. Counting number: Number = 120 then SetNumber(200), shown every 0.2 s: [{0}]", Join(shown));
	}

	static void RemoteLogging(string[] args)
	{
		System.Diagnostics.Process server = null;
		var url = args.Length > 0 ? args[0] : null;
		var file = args.Length > 1 ? args[1] : System.IO.Path.GetTempFileName();
		if (url == null)
		{
			var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			listener.Start();
			var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			url = "http://127.0.0.1:" + port;
			var dll = System.IO.Path.Combine(AppContext.BaseDirectory, "LogServer.dll");
			server = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("dotnet", $"\"{dll}\" {port} \"{file}\"") { RedirectStandardOutput = true });
			server.StandardOutput.ReadLine();
		}
		var lines = System.IO.File.Exists(file) ? System.IO.File.ReadAllLines(file).Length : 0;

		// The game's settings asset, as Unity loads it.
		var config = ScriptableObject.CreateInstance<GameConfig>();
		config.buildName = "fenmeto-example";
		config.buildVersion = "1.0";
		config.buildNumber = "42";
		config.loggerURL = url;
		config.sendMongoLogs = true;
		config.minMongoLogUploadSize_kb = 0;
		Backpack.Locator.Register(config);
		var logger = Load(Create("Logger").AddComponent<RemoteLogger.Logger>());
		logger.LogEvent("shop", "buy", 120, "gem_pack");
		LogMediator.LogEvent("ui", "open_popup", "Settings");
		System.Threading.Thread.Sleep(300);
		logger.TrySubmitLogs();
		for (var i = 0; i < 4; i++)
		{
			Engine.Step(0.02f);
		}
		var received = System.IO.File.ReadAllLines(file).Skip(lines).Select(line => (Dictionary<string, object>)MiniJSON.Json.Deserialize(line))
			.Where(e => (string)e["#session_id"] == logger.SessionId).ToList();
		Console.WriteLine("16. Remote logging: persistent id {0}; the server received this session's [{1}] with build {2}, scene {3}",
			logger.PersistentId, Join(received.Select(e => e["category"] + "/" + e["action"])), received.Select(e => e["#build_name"]).FirstOrDefault(), received.Select(e => e["#scene"]).FirstOrDefault());
		if (server != null)
		{
			server.Kill();
		}
	}

	// One frame of the game: the engine steps, then the game updates InputInterface and reads it.
	static string InputFrame()
	{
		Engine.Step(0.02f);
		InputInterface.Update();
		return string.Format("{0}{1}@{2:0},{3:0}", InputInterface.GetKeyDown(KeyCode.Space) ? "jump" : "", InputInterface.GetMouseButton(0) ? "fire" : "",
			InputInterface.mousePosition.x, InputInterface.mousePosition.y);
	}

	static void InputPlayback()
	{
		InputInterface.Init();
		InputInterface.GetKeyDown(KeyCode.Space);
		InputInterface.StartRecordInput();
		var live = new List<string>();
		Input.SetMousePosition(new Vector3(640f, 360f, 0f));
		live.Add(InputFrame());
		Input.SetKey(KeyCode.Space, true);
		live.Add(InputFrame());
		Input.SetKey(KeyCode.Space, false);
		Input.SetMouseButton(0, true);
		Input.SetMousePosition(new Vector3(900f, 100f, 0f));
		live.Add(InputFrame());
		Input.SetMouseButton(0, false);
		live.Add(InputFrame());
		var saved = InputInterface.SaveRecordInputsByString();
		var keyframes = InputInterface.LoadRecordInputsFromString(saved);
		var offsets = Join(keyframes.Select(k => k.updateCnt));
		Input.SetMousePosition(Vector3.zero);
		var ended = false;
		InputInterface.StartPlayInput(keyframes, true, () => ended = true);
		var played = Enumerable.Range(0, 18).Select(i => InputFrame()).ToList().Skip(10);
		Console.WriteLine("17. Input recording: live [{0}] saved as {1} chars, keyframes at [{2}]; played back from the 10th update [{3}]; onEnd {4}, live again {5}",
			Join(live), saved.Length, offsets, Join(played), ended, !InputInterface.isPlayingInput);
	}

	static GameObject Prefab(string name, params Type[] components)
	{
		var go = Create(name);
		go.AddComponent<RectTransform>();
		foreach (var type in components)
		{
			go.AddComponent(type);
		}
		return go;
	}

	static void Popups()
	{
		// Prefabs, then the pool and the Overlay popup system, as the scene holds them.
		var spinnerPrefab = Prefab("Spinner", typeof(Canvas), typeof(UnityEngine.UI.CanvasScaler), typeof(Spinner));
		var layer = new GameObject("SpinnerLayer");
		layer.transform.SetParent(spinnerPrefab.transform, false);
		var spinnerAction = layer.AddComponent<SpinnerAction>();
		spinnerAction.canvasGroup = layer.AddComponent<CanvasGroup>();
		spinnerAction.spinner = new GameObject("Icon").transform;
		spinnerAction.spinner.SetParent(layer.transform, false);
		typeof(Spinner).GetField("spinnerLayer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(spinnerPrefab.GetComponent<Spinner>(), spinnerAction);
		var pool = Create("ObjectPool").AddComponent<ObjectPool>();
		pool.prefabs = new[] { Prefab("PopupBackground", typeof(UnityEngine.UI.Image)), Prefab("RewardPopup", typeof(Canvas), typeof(UnityEngine.UI.CanvasScaler), typeof(RewardPopup)), spinnerPrefab };
		Load(pool);
		var overlay = Create("Overlay").AddComponent<PopupSystem>();
		overlay.id = "Overlay";
		overlay.isDefault = true;
		overlay.canvasCamera = new GameObject("UICamera").AddComponent<Camera>();
		Load(overlay);
		RemoteLogger.Logger.Instance.debugMode = true;
		var log = new System.IO.StringWriter();
		var stderr = Console.Error;
		Console.SetError(log);

		var first = overlay.OpenPopup("RewardPopup", new DefaultPopupProp());
		var dismissed = false;
		overlay.OpenAndWaitPopup("RewardPopup", new DefaultPopupProp(), () => dismissed = true);
		var second = overlay.TopPopup;
		var background = second.transform.GetChild(0).GetComponent<UnityEngine.UI.Image>();
		var alphas = new List<string>();
		for (var i = 0; i < 3; i++)
		{
			Engine.Step(0.1f);
			alphas.Add(background.color.a.ToString("F2"));
		}
		var opened = string.Format("{0} open, top is the second ({1}), planes {2} and {3}, background alpha [{4}]", overlay.PopupCount, overlay.TopPopup == second,
			first.GetComponent<Canvas>().planeDistance, second.GetComponent<Canvas>().planeDistance, Join(alphas));
		overlay.PopPopup();
		Engine.Step(0.1f);
		var afterPop = string.Format("after PopPopup: {0} open, onDismiss ran {1}, popup pooled {2}", overlay.PopupCount, dismissed, !second.gameObject.activeSelf);
		overlay.DismissAll();
		Console.SetError(stderr);
		Console.WriteLine("18. Popups: {0}; {1}; after DismissAll {2} open; logged open_popup x{3}, close_popup x{4}", opened, afterPop, overlay.PopupCount,
			log.ToString().Split("action: open_popup").Length - 1, log.ToString().Split("action: close_popup").Length - 1);
		RemoteLogger.Logger.Instance.debugMode = false;

		var loading = Spinner.Open(0.5f);
		var saving = Spinner.Open();
		var shared = overlay.PopupCount;
		var spinner = (Spinner)overlay.TopPopup;
		var group = spinner.transform.GetChild(1).GetComponent<CanvasGroup>();
		var shown = new List<string>();
		for (var i = 0; i < 10; i++)
		{
			Engine.Step(0.1f);
			shown.Add(group.alpha.ToString("F1"));
		}
		var turned = spinner.transform.GetChild(1).GetChild(0).rotation * new Vector3(1f, 0f, 0f);
		var angle = Math.Atan2(turned.y, turned.x) * 180.0 / Math.PI;
		loading.Dispose();
		loading.Dispose();
		Engine.Step(0.1f);
		var stillOpen = overlay.PopupCount;
		saving.Dispose();
		var hidden = new List<string>();
		for (var i = 0; i < 6; i++)
		{
			Engine.Step(0.1f);
			hidden.Add(group.alpha.ToString("F1"));
		}
		Console.WriteLine("19. Spinner: two Open() calls share {0} popup; alpha every 0.1 s after a 0.5 s delay [{1}], icon at {2:F0} deg after 1 s; one disposed twice: {3} open; both disposed, alpha [{4}], then {5} open",
			shared, Join(shown), angle, stillOpen, Join(hidden), overlay.PopupCount);
	}

	// An avatar as a PNG file, a colour gradient of the size given; its file:// URL.
	static string Avatar(string name, int width, int height)
	{
		var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), name + ".png");
		var data = Enumerable.Range(0, width * height).SelectMany(i => new byte[] { (byte)(i % width * 8), (byte)(i / width * 8), 128, 255 }).ToArray();
		using (var stream = System.IO.File.Create(path))
		{
			new StbImageWriteSharp.ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
		}
		return new Uri(path).AbsoluteUri;
	}

	static void ProfilePictures()
	{
		var manager = Create("ProfileSprites").AddComponent<ProfileSpriteManager>();
		manager.atlasWidth = 64;
		manager.atlasHeight = 64;
		manager.defaultProfileSprite = Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), Vector2.one * 0.5f);
		manager.defaultProfileSprite.name = "default";
		Load(manager);
		var results = new List<string>();
		var sprites = new List<Sprite>();
		var pages = new List<Texture2D>();
		Action<Sprite> onSuccess = sprite =>
		{
			sprites.Add(sprite);
			if (sprite.name == null && !pages.Contains(sprite.texture))
			{
				pages.Add(sprite.texture);
			}
			results.Add(sprite.name ?? string.Format("page {0} at ({1}, {2})", pages.IndexOf(sprite.texture) + 1, sprite.rect.x, sprite.rect.y));
		};
		manager.Fetch("friends", "", 24, 24, onSuccess, null);
		foreach (var name in new[] { "alice", "bob", "carol", "dave", "erin" })
		{
			manager.Fetch("friends", Avatar(name, name == "bob" ? 48 : 24, 24), 24, 24, onSuccess, () => results.Add("failed"));
		}
		manager.Fetch("friends", "file:///nonexistent/frank.png", 24, 24, onSuccess, () => results.Add("frank failed"));
		Engine.Step(0.02f);
		manager.Fetch("friends", Avatar("alice", 24, 24), 24, 24, onSuccess, null);
		var bob = sprites[2];
		var pixel = bob.texture.GetPixels32()[((int)bob.rect.y + 4) * 64 + (int)bob.rect.x + 3];
		Console.WriteLine("20. Profile pictures: [{0}]; alice again is the same sprite {1}; bob (48 x 24, scaled to 24 x 24) pixel (3, 4) on the atlas {2}",
			Join(results), sprites.Last() == sprites[1], pixel);
	}
}
