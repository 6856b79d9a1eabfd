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

	public static void Main()
	{
		EncryptedValues();
		Records();
		ChangeNotification();
		WeightedRandom();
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
}
