// The example plays the host's part: it builds a scene in code as Unity would load it, steps frames,
// and prints one line per job with what the project's code computed.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Main runs each numbered job in turn against one engine stepped by hand; job 16 runs inside
/// RemoteLogging.
/// </summary>
public static class Program
{
	/// <summary>
	/// Minimal records for job 2: Item holds one count; Profile holds a level, a nickname and
	/// string-keyed Items.
	/// </summary>
	public class Item : Record
	{
		public int count;
	}

	public class Profile : Record
	{
		public int level;
		public string nickname;
		public readonly StrRecordCollection<Item> items = new StrRecordCollection<Item>();
	}

	class Wallet : SingletonPublisher<Wallet>
	{
	}

	class AudioManager : SingletonBehaviour<AudioManager>
	{
		/// <summary>
		/// Static, so the text appended by OnInit and OnFinalize outlives the destroyed manager and
		/// job 10 can still print it.
		/// </summary>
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

	// The game's own popup.
	public class RewardPopup : Popup<RewardPopup, DefaultPopupProp>
	{
	}

	// Optional arguments: the URL of a running log server and the file it appends to;
	// without them the example starts the log server from stubs/ itself.
	public static void Main(string[] args)
	{
		var coins = new SafeInt(250);
		var loadedCoins = new SafeInt(0);
		// The dump of coins is loaded over a zero-valued SafeInt, and the printed Value shows what
		// came back.
		loadedCoins.LoadOverwrite(coins.Dump());
		// Only the first eight characters of the dump's sValue entry are printed; the cast needs a
		// string there, and Substring throws if it is shorter than eight.
		Console.WriteLine("1. Encrypted values: SafeInt(250) dumped as '{0}...', loaded back as {1}", ((string)coins.Dump()["sValue"]).Substring(0, 8), loadedCoins.Value);

		var saved = new Profile { level = 5, nickname = "ann" };
		// GetOrCreate adds the gem item on first use, then the saved copy's count is set to 3.
		saved.items.GetOrCreate("gem").count = 3;
		var profile = new Profile();
		var heard = 0;
		// Counts each call of the listener across the load, merge and dirty marking below.
		profile.Listen(() => heard++);
		profile.LoadOverwrite(saved.Dump());
		// Set after the load and before the merge: with level 5 loaded, the incoming 2 makes the
		// predicate 2 >= 5 false.
		profile.SetMergeStrategy("level", v => (int)v >= profile.level);
		// saved is changed after its first dump, so the second dump carries level 2 and gem count
		// 9.
		saved.level = 2;
		saved.items["gem"].count = 9;
		profile.Merge(saved.Dump());
		// The revision is read before the key item is created and marked dirty, and DumpChanges is
		// asked from that revision.
		var rev = profile.Revision;
		profile.items.GetOrCreate("key").MarkDirty();
		// The items entry is cast to a string-keyed dictionary; keys starting with @@ are left out
		// of the printed list.
		var changes = (Dictionary<string, object>)profile.DumpChanges(rev)["items"];
		Console.WriteLine("2. Records: lv5 gem 3 loaded, then lv2 gem 9 merged: {0} lv{1} gem {2}; changes since rev {3}: items [{4}]; {5} changes heard",
			profile.nickname, profile.level, profile.items["gem"].count, rev, Join(changes.Keys.Where(k => !k.StartsWith("@@"))), heard);

		var hp = new ReactiveValue<int>(10);
		var seen = new List<int>();
		// seen.Add receives each emitted value, including any emitted at the Pipe call itself; 7
		// is set after.
		hp.Pipe(seen.Add);
		hp.Value = 7;
		var sources = new List<string>();
		// The listener records each source string passed to NotifyChange.
		Wallet.instance.AddChangeListener((string source) => sources.Add(source));
		Wallet.instance.NotifyChange("shop");
		Console.WriteLine("3. Change notification: ReactiveValue emitted [{0}]; SingletonPublisher heard [{1}]", Join(seen), Join(sources));

		// Each of the 8000 draws gets its own weights array of 2, 0 and 6; the print counts how
		// many draws returned 0, 1 and 2.
		var draws = Enumerable.Range(0, 8000).Select(i => RandomUtility.SelectIndex(new[] { 2f, 0f, 6f })).ToList();
		Console.WriteLine("4. RandomUtility.SelectIndex over weights [2, 0, 6], 8000 draws: [{0}]", Join(new[] { 0, 1, 2 }.Select(k => draws.Count(d => d == k))));

		// Create leaves the object inactive, so the fields below are set before Load activates it.
		var pattern = Create("Floor").AddComponent<PatternRenderer>();
		pattern.repeat = new Vector2(2.5f, 2f);
		pattern.tileSize = new Vector2(1f, 1f);
		var mesh = Load(pattern).GetComponent<MeshFilter>().sharedMesh;
		// triangles holds three indices per triangle, hence the division by 3.
		Console.WriteLine("5. Pattern mesh: 2.5 x 2 tiles of 1 x 1 -> {0} vertices, {1} triangles, size {2}, last uv.x {3}",
			mesh.vertices.Length, mesh.triangles.Length / 3, mesh.bounds.size, mesh.uv[mesh.uv.Length - 1].x);

		// Every material below uses this one shader.
		var shader = Shader.Find("Sprites/Default");
		var bar = Create("HealthBar").AddComponent<MeshRenderer>();
		// Gauge and cutoff values are set before activation, on the same object as the
		// MeshRenderer.
		bar.gameObject.AddComponent<RendererGauge>().progress = 0.3f;
		bar.gameObject.AddComponent<RendererCutoff>().cutoff = 0.4f;
		var selector = bar.gameObject.AddComponent<MaterialSelector>();
		selector.materials = new[] { new Material(shader) { name = "full" }, new Material(shader) { name = "empty" } };
		// full sits at index 0 and empty at index 1; SetImage(1) runs after activation, and the
		// print shows the renderer's shared material name.
		Load(selector).SetImage(1);
		var rock = Create("Rock").AddComponent<MeshRenderer>();
		// materialOnAwake is private, so SetField writes it through reflection before Load(rock)
		// activates the object.
		SetField(rock.gameObject.AddComponent<MaterialSetter>(), "materialOnAwake", new Material(shader) { name = "rock" });
		// Made with new GameObject rather than Create, so it is active at once; OnColorUpdate is
		// called directly with (1, 0.5, 0).
		var tint = new GameObject("Tint").AddComponent<MaterialColorRenderer>();
		tint.material = new Material(shader);
		tint.OnColorUpdate(new Color(1f, 0.5f, 0f));
		var icon = Create("Icon").AddComponent<PlatformSpriteSelector>();
		// Only the android field gets a sprite, an 8 x 8 one with centred pivot; its name lets the
		// print tell which sprite the SpriteRenderer holds.
		icon.android = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.one * 0.5f);
		icon.android.name = "android_icon";
		Load(rock);
		Load(icon);
		// One 0.02 s frame runs before the property block and materials are read.
		Engine.Step(0.02f);
		var block = new MaterialPropertyBlock();
		// Copies the renderer's property block into block so _Progress and _Cutoff can be read by
		// property ID.
		bar.GetPropertyBlock(block);
		Console.WriteLine("6. Shader properties: _Progress {0}, _Cutoff {1}; material '{2}' after SetImage(1); MaterialSetter '{3}' shadows {4}; tint {5}; sprite '{6}'",
			block.GetFloat(Shader.PropertyToID("_Progress")), block.GetFloat(Shader.PropertyToID("_Cutoff")), bar.sharedMaterial.name,
			rock.sharedMaterial.name, rock.shadowCastingMode, tint.material.color, icon.GetComponent<SpriteRenderer>().sprite.name);

		var grid = Create("Inventory").AddComponent<GridLayout>();
		// Six slots, matching 3 cols times 2 rows, are added as children while the grid is still
		// inactive.
		for (var i = 0; i < 6; i++)
		{
			Create("Slot" + i, grid.transform);
		}
		grid.cols = 3;
		grid.rows = 2;
		grid.padding = new Vector2(1.5f, 1f);
		grid.alterLines = true;
		// DoEditorAction runs from code after activation; the print then reads each child's
		// localPosition.
		Load(grid).DoEditorAction();
		var panel = Create("Panel").AddComponent<SpriteRenderer>();
		// A 300 x 100 pixel sprite with centred pivot, placed at (2, 1, 0) below.
		panel.sprite = Sprite.Create(new Texture2D(300, 100), new Rect(0, 0, 300, 100), Vector2.one * 0.5f);
		panel.transform.position = new Vector3(2f, 1f, 0f);
		var badge = Create("Badge").AddComponent<RendererAnchor>();
		badge.target = panel;
		// The badge targets the panel's RIGHT anchor, with 0.2 added on x.
		badge.anchorType = RendererAnchorType.RIGHT;
		badge.addPosition = new Vector3(0.2f, 0f, 0f);
		// Label is a child of the panel, so its printed position is local to the panel.
		var label = Create("Label", panel.transform).AddComponent<RendererAligner>();
		label.gameObject.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(120, 40), new Rect(0, 0, 120, 40), Vector2.one * 0.5f);
		Load(panel);
		Load(badge);
		Load(label);
		Engine.Step(0.02f);
		Console.WriteLine("7. Layout: grid {0}; badge anchored at {1}; aligned label at local {2}",
			Join(Enumerable.Range(0, 6).Select(i => (Vector2)grid.transform.GetChild(i).localPosition)), badge.transform.position, label.transform.localPosition);

		// Load returns the component, so the camera's position is set right after activation.
		Load(Create("Main Camera").AddComponent<RenderLayerSorter>()).transform.position = new Vector3(0f, 10f, -10f);
		var sprites = new List<SpriteRenderer>();
		foreach (var (name, z) in new[] { ("Tree", 4f), ("Player", 1f), ("House", 9f), ("Rock", -3f) })
		{
			sprites.Add(Create(name).AddComponent<SpriteRenderer>());
			// x comes from the list count after the Add, so Tree, Player, House and Rock sit at x
			// 1, 2, 3 and 4, with z 4, 1, 9 and -3.
			sprites.Last().transform.position = new Vector3(sprites.Count, 0f, z);
			// Each sortable is added and activated after its sprite's position is set.
			Load(sprites.Last().gameObject.AddComponent<RenderLayerSortable>());
		}
		Engine.Step(0.02f);
		Console.WriteLine("8. Layer sorting: {0}", Join(sprites.Select(r => r.name + "=" + r.sortingOrder)));

		// The parent Track is made with new GameObject and is active; the path itself waits for
		// Load.
		var path = Create("Path", new GameObject("Track").transform).AddComponent<SplinePath>();
		// Moving the parent to z 5 puts every point 5 further along z in world space than its
		// local position.
		path.transform.parent.position = new Vector3(0f, 0f, 5f);
		for (var i = 0; i < 16; i++)
		{
			// Sixteen points at x 0 to 15 with y = sin(i * 0.5); Point8, for example, sits at
			// local (8, sin 4), about (8, -0.757).
			Create("Point" + i, path.transform).transform.localPosition = new Vector3(i, (float)Math.Sin(i * 0.5f), 0f);
		}
		Load(path);
		Engine.Step(0.02f);
		// World positions at parameters 0, 0.5 and 1, then the progress of child 8, printed to
		// three decimals.
		Console.WriteLine("9. Spline path: world position at 0, 0.5, 1: {0}; progress of Point8 {1:F3}",
			Join(new[] { 0f, 0.5f, 1f }.Select(path.ComputeWorldPosition)), path.ComputeProgressOf(path.transform.GetChild(8)));

		// Two objects share the key managers; the first is activated before the second.
		var first = Create("Managers").AddComponent<PermanentObject>();
		first.permanentKey = "managers";
		var second = Create("Managers (second scene)").AddComponent<PermanentObject>();
		second.permanentKey = "managers";
		Load(first);
		Load(second);
		// Load returns the activated AudioManager, so it can be compared with the static instance.
		var manager = Load(Create("Audio").AddComponent<AudioManager>());
		var found = AudioManager.instance == manager;
		// After the destroy, the print shows the events text and whether instance is null.
		UnityEngine.Object.Destroy(manager.gameObject);
		Console.WriteLine("10. Object lifetime: 'managers' alive: first {0}, second {1}; singleton found {2}, {3}; instance after destroy: {4}",
			first != null, second != null, found, AudioManager.events.Trim(), AudioManager.instance == null ? "null" : "kept");

		var collection = Create("Sounds").AddComponent<SoundCollection>();
		// Each tuple is a name, a length in seconds and a default volume; the clip gets 44100 *
		// seconds samples per channel, such as 11025 for the 0.25 s coin.
		collection.sounds = new[] { ("coin", 0.25f, 0.7f), ("field", 60f, 0.6f), ("battle", 60f, 1f) }.Select(s => new SoundPack
		{
			name = s.Item1, clips = new[] { new SoundInfo { clip = AudioClip.Create(s.Item1, (int)(44100 * s.Item2), 2, 44100, false), defaultVolume = s.Item3 } }
		}).ToArray();
		var player = Create("SoundPlayer").AddComponent<SoundPlayer>();
		// The collection is activated as it is assigned, before the player is loaded.
		player.soundCollection = Load(collection);
		Load(player);
		var coin = SoundPlayer.PlayAndGetSource("coin");
		var looped = SoundPlayer.PlayAndGetSource("coin", 0.2f, 1f, true);
		// Both playing states are captured before any frame runs.
		var playing = coin.IsPlaying + "/" + looped.IsPlaying;
		// A 0.3 s step, longer than the 0.25 s coin clip.
		Engine.Step(0.3f);
		Console.WriteLine("11. Sound effects: a 0.25 s coin and a looped one, playing {0}; after 0.3 s {1}/{2}", playing, coin.IsPlaying, looped.IsPlaying);

		var bgm = Create("BGM").AddComponent<BGMPlayer>();
		bgm.soundCollection = collection;
		bgm.crossFadeTime = 2f;
		Load(bgm).Play("field");
		// A 3 s step, longer than the 2 s crossFadeTime, runs before battle is requested at volume
		// 0.9.
		Engine.Step(3f);
		bgm.Play("battle", 0.9f);
		// playingAudioSource_ is private, so it is read through reflection.
		var source = typeof(BGMPlayer).GetField("playingAudioSource_", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		// The field is read again after each 0.5 s frame, so a replaced source is picked up; five
		// frames cover 2.5 s.
		var volumes = Frames(5, 0.5f, () => ((AudioSource)source.GetValue(bgm)).volume.ToString("F2"));
		Console.WriteLine("12. Music: field, then battle at 0.9 cross-fading over 2 s: volume every 0.5 s [{0}]; playing {1}", volumes, bgm.PlayingBGMName);

		var flip = Create("Menu").AddComponent<PositionFlip>();
		// Starts at y 3; the move is 4 on y over 0.5 s.
		flip.transform.localPosition = new Vector3(0f, 3f, 0f);
		flip.duration = 0.5f;
		flip.deltaLocalPos = new Vector3(0f, 4f, 0f);
		Load(flip).Hide();
		// Six 0.1 s frames span 0.6 s, past the 0.5 s duration.
		Console.WriteLine("13. Position flip: Hide() from y 3 over 0.5 s, y every 0.1 s [{0}]", Frames(6, 0.1f, () => flip.transform.localPosition.y.ToString("F2")));

		var font = new Font("Arial");
		var title = Create("Title").AddComponent<PTextMesh>();
		title.Font = font;
		// Two lines, the second ending in an [icon:0] tag.
		title.Text = "Stage 1\nclear [icon:0]";
		title.CharacterSize = 0.5f;
		// iconMaterial is private; its name, icons, lets the print find it among the renderer's
		// materials.
		SetField(title, "iconMaterial", new Material(shader) { name = "icons" });
		// mesh is reused: it now holds the text's mesh, taken at activation and printed after one
		// frame.
		mesh = Load(title).GetComponent<MeshFilter>().sharedMesh;
		Engine.Step(0.02f);
		Console.WriteLine("14. Text mesh: 'Stage 1\\nclear [icon:0]' at size 0.5 -> {0} vertices, size {1}, materials [{2}]",
			mesh.vertices.Length, mesh.bounds.size, Join(title.GetComponent<MeshRenderer>().sharedMaterials.Select(m => m.name)));

		var score = Create("Score").AddComponent<NumberText>();
		score.GetComponent<PTextMesh>().Font = font;
		// Number is set to 120 on the component Load returns, then SetNumber(200); five 0.2 s
		// frames print the text over 1 s.
		Load(score).Number = 120;
		score.SetNumber(200);
		Console.WriteLine("15. Counting number: Number = 120 then SetNumber(200), shown every 0.2 s: [{0}]", Frames(5, 0.2f, () => score.GetComponent<PTextMesh>().Text));

		// Job 16 runs here, so its line prints between 15 and 17.
		RemoteLogging(args);

		InputInterface.Init();
		InputInterface.GetKeyDown(KeyCode.Space);
		// Recording starts before the four frames below.
		InputInterface.StartRecordInput();
		// Each tuple gives Space held, mouse button 0 held, and the mouse x and y for one frame.
		foreach (var (jump, fire, x, y) in new[] { (false, false, 640f, 360f), (true, false, 640f, 360f), (false, true, 900f, 100f), (false, false, 900f, 100f) })
		{
			Input.SetKey(KeyCode.Space, jump);
			Input.SetMouseButton(0, fire);
			Input.SetMousePosition(new Vector3(x, y, 0f));
			// One 0.02 s frame per tuple; ReadInput's result is not kept.
			Frames(1, 0.02f, ReadInput);
		}
		var record = InputInterface.SaveRecordInputsByString();
		// The live mouse is set to (0, 0) before playback starts.
		Input.SetMousePosition(Vector3.zero);
		var ended = false;
		// The record string is loaded back and played with true, and onEnd sets ended.
		InputInterface.StartPlayInput(InputInterface.LoadRecordInputsFromString(record), true, () => ended = true);
		// The first ten playback frames are stepped without keeping their output; the next eight
		// are printed.
		Frames(10, 0.02f, ReadInput);
		var played = Frames(8, 0.02f, ReadInput);
		Console.WriteLine("17. Input recording: recorded as {0} chars; played back from the 10th update [{1}]; onEnd {2}", record.Length, played, ended);

		// Prefabs, then the pool and the Overlay popup system, as the scene holds them.
		var spinnerPrefab = Prefab("Spinner", typeof(Canvas), typeof(UnityEngine.UI.CanvasScaler), typeof(Spinner));
		var layer = new GameObject("SpinnerLayer");
		layer.transform.SetParent(spinnerPrefab.transform, false);
		// The layer under the prefab carries the SpinnerAction, its CanvasGroup and an Icon child
		// as the spinner transform.
		var spinnerAction = layer.AddComponent<SpinnerAction>();
		spinnerAction.canvasGroup = layer.AddComponent<CanvasGroup>();
		spinnerAction.spinner = new GameObject("Icon").transform;
		spinnerAction.spinner.SetParent(layer.transform, false);
		// spinnerLayer is private, so SetField links the prefab's Spinner to this layer.
		SetField(spinnerPrefab.GetComponent<Spinner>(), "spinnerLayer", spinnerAction);
		var pool = Create("ObjectPool").AddComponent<ObjectPool>();
		// GetObjectForType matches prefabs by name, so these names are the ones asked for; when
		// two prefabs share a name, the last one wins.
		pool.prefabs = new[] { Prefab("PopupBackground", typeof(UnityEngine.UI.Image)), Prefab("RewardPopup", typeof(Canvas), typeof(UnityEngine.UI.CanvasScaler), typeof(RewardPopup)), spinnerPrefab };
		// Activation runs ObjectPool.Awake, which sets ObjectPool.Default to this pool.
		Load(pool);
		var overlay = Create("Overlay").AddComponent<PopupSystem>();
		overlay.id = "Overlay";
		overlay.isDefault = true;
		overlay.canvasCamera = new GameObject("UICamera").AddComponent<Camera>();
		Load(overlay);

		// One RewardPopup is opened directly and a second through OpenAndWaitPopup, whose callback
		// sets dismissed.
		var reward = overlay.OpenPopup("RewardPopup", new DefaultPopupProp());
		var dismissed = false;
		overlay.OpenAndWaitPopup("RewardPopup", new DefaultPopupProp(), () => dismissed = true);
		var top = overlay.TopPopup;
		// Three 0.1 s frames read the alpha of the Image on the top popup's first child.
		var alphas = Frames(3, 0.1f, () => top.transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().color.a.ToString("F2"));
		var opened = string.Format("{0} open, planes {1} and {2}, top background alpha [{3}]", overlay.PopupCount,
			reward.GetComponent<Canvas>().planeDistance, top.GetComponent<Canvas>().planeDistance, alphas);
		overlay.PopPopup();
		// One 0.1 s frame runs after PopPopup, then the print checks dismissed and whether top is
		// inactive.
		Engine.Step(0.1f);
		Console.WriteLine("18. Popups: {0}; after PopPopup: {1} open, onDismiss ran {2}, popup pooled {3}", opened, overlay.PopupCount, dismissed, !top.gameObject.activeSelf);

		// The count before the spinners open, so added and the final count are relative to it.
		var before = overlay.PopupCount;
		var loading = Spinner.Open(0.5f);
		var saving = Spinner.Open();
		var added = overlay.PopupCount - before;
		// The CanvasGroup on the top popup's second child.
		var group = overlay.TopPopup.transform.GetChild(1).GetComponent<CanvasGroup>();
		var shown = Frames(10, 0.1f, () => group.alpha.ToString("F1"));
		// Rotates the x axis by the icon's rotation; Atan2 of the result's y and x, in degrees, is
		// the printed angle.
		var turned = group.transform.GetChild(0).rotation * new Vector3(1f, 0f, 0f);
		// Both handles are disposed, then six 0.1 s frames read the alpha again for the print.
		loading.Dispose();
		saving.Dispose();
		Console.WriteLine("19. Spinner: Open(0.5) and Open() add {0} popup; alpha every 0.1 s [{1}], icon at {2:F0} deg after 1 s; both disposed: alpha [{3}], then {4} spinner popups",
			added, shown, Math.Atan2(turned.y, turned.x) * 180.0 / Math.PI, Frames(6, 0.1f, () => group.alpha.ToString("F1")), overlay.PopupCount - before);

		var atlas = Create("ProfileSprites").AddComponent<ProfileSpriteManager>();
		// Pages are 64 x 64 pixels and each picture is 24 x 24.
		atlas.atlasWidth = 64;
		atlas.atlasHeight = 64;
		Load(atlas);
		var fetched = new List<Sprite>();
		foreach (var friend in new[] { "alice", "bob", "carol", "dave", "erin" })
		{
			// Each friend's avatar URL is fetched into the friends group, and fetched.Add collects
			// each returned sprite in order.
			atlas.Fetch("friends", Avatar(friend), 24, 24, fetched.Add, null);
		}
		Engine.Step(0.02f);
		// Distinct keeps textures in first-seen order, so IndexOf + 1 numbers the pages from 1.
		var pages = fetched.Select(s => s.texture).Distinct().ToList();
		Console.WriteLine("20. Profile pictures: 24 x 24 pictures on 64 x 64 atlas pages: [{0}]",
			Join(fetched.Select(s => string.Format("page {0} at ({1}, {2})", pages.IndexOf(s.texture) + 1, s.rect.x, s.rect.y))));
		// Clears the engine's state after the last job.
		Engine.Clear();
	}

	// A GameObject that wakes on Load, after its fields are set, as Unity loads a scene.
	static GameObject Create(string name, Transform parent = null)
	{
		var go = new GameObject(name);
		// Deactivated first, so the object wakes only when Load activates it.
		go.SetActive(false);
		// false keeps the local position, rotation and scale as they are; a null parent leaves the
		// object at the root.
		go.transform.SetParent(parent, false);
		return go;
	}

	static T Load<T>(T component) where T : Component
	{
		// Activating the object wakes its components after the caller has set their fields.
		component.gameObject.SetActive(true);
		return component;
	}

	static GameObject Prefab(string name, params Type[] components)
	{
		var go = Create(name);
		// The RectTransform is added before the listed components, which follow in the order
		// given.
		go.AddComponent<RectTransform>();
		foreach (var type in components)
		{
			go.AddComponent(type);
		}
		return go;
	}

	// A private serialized field, as Unity's serialization sets it.
	static void SetField(object target, string field, object value)
	{
		// GetField finds no private field declared on a base class; when the field is missing it
		// returns null, and SetValue then throws NullReferenceException.
		target.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(target, value);
	}

	// Steps count frames of the given length; what read gives after each.
	static string Frames(int count, float seconds, Func<string> read)
	{
		var values = new List<string>();
		for (var i = 0; i < count; i++)
		{
			// Steps before reading, so the first value comes after one frame: Frames(3, 0.1f,
			// read) reads at 0.1, 0.2 and 0.3 s.
			Engine.Step(seconds);
			values.Add(read());
		}
		return Join(values);
	}

	static string Join<T>(IEnumerable<T> items)
	{
		return string.Join(", ", items);
	}

	// The game's part of a frame: it updates InputInterface and reads it.
	static string ReadInput()
	{
		// Update runs first so the queries see this frame's state.
		InputInterface.Update();
		// With GetKeyDown true and button 0 up at (640, 360) this gives jump@640,360; with neither
		// at (900, 100) it gives @900,100.
		return string.Format("{0}{1}@{2:0},{3:0}", InputInterface.GetKeyDown(KeyCode.Space) ? "jump" : "", InputInterface.GetMouseButton(0) ? "fire" : "",
			InputInterface.mousePosition.x, InputInterface.mousePosition.y);
	}

	static void RemoteLogging(string[] args)
	{
		// Stays null when a URL is given, so only a server started here is killed at the end.
		System.Diagnostics.Process server = null;
		var url = args.Length > 0 ? args[0] : null;
		// Without a second argument, a new temp file is created for the server to append to.
		var file = args.Length > 1 ? args[1] : System.IO.Path.GetTempFileName();
		if (url == null)
		{
			// Port 0 lets the system pick a free loopback port; the listener stops so the server
			// can bind that port.
			var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			listener.Start();
			var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			url = "http://127.0.0.1:" + port;
			// LogServer.dll is expected beside the running program.
			var dll = System.IO.Path.Combine(AppContext.BaseDirectory, "LogServer.dll");
			server = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("dotnet", $"\"{dll}\" {port} \"{file}\"") { RedirectStandardOutput = true });
			// Blocks until the server writes its first output line, before any log is sent.
			server.StandardOutput.ReadLine();
		}

		// The game's settings asset, as Unity loads it.
		var config = ScriptableObject.CreateInstance<GameConfig>();
		config.buildName = "fenmeto-example";
		config.loggerURL = url;
		config.sendMongoLogs = true;
		config.minMongoLogUploadSize_kb = 0;
		// Registered under typeof(GameConfig), the key GameConfig.Default resolves.
		Backpack.Locator.Register(config);
		var logger = Load(Create("Logger").AddComponent<RemoteLogger.Logger>());
		// LogMediator passes the event on only when a Logger instance exists, so this call must
		// follow the Load above.
		LogMediator.LogEvent("shop", "buy", "gem_pack");
		// Waits 300 ms of real time before submitting.
		System.Threading.Thread.Sleep(300);
		logger.TrySubmitLogs();
		Frames(4, 0.02f, () => "");
		// Each file line is parsed as one JSON object; only events with this logger's SessionId
		// are kept, so older lines in a reused file are skipped.
		var received = System.IO.File.ReadAllLines(file).Select(line => (Dictionary<string, object>)MiniJSON.Json.Deserialize(line))
			.Where(e => (string)e["#session_id"] == logger.SessionId).ToList();
		// FirstOrDefault gives null when nothing came back, which prints as empty.
		Console.WriteLine("16. Remote logging: persistent id {0}; the server received this session's [{1}] with build {2}, scene {3}",
			logger.PersistentId, Join(received.Select(e => e["category"] + "/" + e["action"])), received.Select(e => e["#build_name"]).FirstOrDefault(), received.Select(e => e["#scene"]).FirstOrDefault());
		server?.Kill();
	}

	// An avatar as a 24 x 24 PNG file, a colour gradient; its file:// URL.
	static string Avatar(string name)
	{
		// Written to the temp folder as name.png; File.Create overwrites any file of that name.
		var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), name + ".png");
		// Four RGBA bytes per pixel in row order: red is the column times 8 and green the row
		// times 8, up to 184; pixel 25 is column 1, row 1, giving (8, 8, 128, 255).
		var data = Enumerable.Range(0, 24 * 24).SelectMany(i => new byte[] { (byte)(i % 24 * 8), (byte)(i / 24 * 8), 128, 255 }).ToArray();
		using (var stream = System.IO.File.Create(path))
		{
			new StbImageWriteSharp.ImageWriter().WritePng(data, 24, 24, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
		}
		return new Uri(path).AbsoluteUri;
	}
}
