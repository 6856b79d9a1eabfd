/*
 * Checks Record: Dump gives a dictionary, LoadOverwrite replaces fields from one, Merge applies
 * one through per-field and per-item strategies, and DumpChanges returns only what changed since a
 * revision. A listener hears one notification per load or merge. The assembly attribute runs all
 * tests one at a time, since they share static state such as Engine and singletons.
 */
using System;
using System.Collections.Generic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RecordTests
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
		public DayOfWeek day;
		public object note;
		public readonly IntRecordCollection<Item> items = new IntRecordCollection<Item>();
		public readonly StrRecordCollection<Item> named = new StrRecordCollection<Item>();
	}

	static Profile MakeProfile()
	{
		var p = new Profile { level = 3, nickname = "ann", joined = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc), scores = new[] { 1, 2 }, note = "vip" };
		p.items.GetOrCreate(7).count = 5;
		p.named.GetOrCreate("gold").count = 40;
		return p;
	}

	[Fact]
	public void DumpLoadOverwriteAndMergeStrategies()
	{
		var copy = new Profile();
		var heard = 0;
		copy.Listen(() => heard++);
		copy.LoadOverwrite(MakeProfile().Dump());
		// The listener fires once for the whole load, not once per field.
		Assert.Equal(1, heard);
		Assert.Equal(new object[] { 3, "ann", new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc), 5, 40 },
			new object[] { copy.level, copy.nickname, copy.joined, copy.items[7].count, copy.named["gold"].count });
		Assert.Equal(new[] { 1, 2 }, copy.scores);
		Assert.Equal("vip", copy.note);

		var incoming = MakeProfile();
		incoming.level = 1;
		incoming.nickname = "bob";
		incoming.items[7].count = 99;
		incoming.items.GetOrCreate(8).count = 1;
		incoming.items[8].MarkDirty();
		// level takes the incoming value only when it is higher: 1 > 3 is false, so it stays 3.
		// nickname has no strategy and takes "bob".
		copy.SetMergeStrategy("level", v => (int)v > copy.level);
		// Items are replaced only when no old item exists, so item 7 keeps 5 and the new item 8
		// gets 1.
		copy.items.SetItemMergeStrategy((key, oldValue, newValue) => oldValue == null);
		copy.Merge(incoming.Dump());
		Assert.Equal(2, heard);
		Assert.Equal(3, copy.level);
		Assert.Equal("bob", copy.nickname);
		Assert.Equal(5, copy.items[7].count);
		Assert.Equal(1, copy.items[8].count);
		Assert.Equal(incoming.items[8].Revision, copy.items[8].Revision);
		// Numbers read from JSON are Int64.
		copy.LoadOverwrite(new Dictionary<string, object> { { "day", 5L } });
		// The Int64 value 5 is converted to the enum member with value 5.
		Assert.Equal(DayOfWeek.Friday, copy.day);
		// Setting a strategy for a field the record does not have throws.
		Assert.Throws<InvalidOperationException>(() => copy.SetMergeStrategy("missing", v => true));
	}

	[Fact]
	public void DumpChangesHoldsOnlyWhatChangedSinceTheRevision()
	{
		var p = MakeProfile();
		p.items.GetOrCreate(8);
		var rev = p.Revision;
		// With nothing changed since the revision, the result is null, not an empty dictionary.
		Assert.Null(p.DumpChanges(rev));

		var heard = new List<RecordBase>();
		p.Listen((RecordBase r) => heard.Add(r));
		p.items[7].count = 9;
		p.items[7].MarkDirty();
		var changes = p.DumpChanges(rev);
		var items = (Dictionary<string, object>)changes["items"];
		// Only the dirty item 7 appears, along with the @@rev and @@modified keys. The untouched
		// item 8 and the whole named collection are left out, and the listener hears the root
		// record.
		Assert.Equal(new[] { "7", "@@rev", "@@modified" }, items.Keys);
		Assert.Equal(9, ((Dictionary<string, object>)items["7"])["count"]);
		Assert.False(changes.ContainsKey("named"));
		Assert.Equal(new RecordBase[] { p }, heard);
	}
}
