/*
 * Checks that safe values survive Dump and LoadOverwrite and fall back when the stored data is
 * altered, that ReactiveValue emits only on change, how publisher listeners and singletons behave,
 * and weighted index selection.
 */
using System;
using System.Collections.Generic;
using Xunit;

public class ValueTests
{
	[Fact]
	public void SafeValuesRoundTripAndFallBackWhenTampered()
	{
		var i = new SafeInt(7);
		var f = new SafeFloat(1.5f);
		var s = new SafeString("init");
		i.Value = 42;
		s.Value = "saved";
		var i2 = new SafeInt(0);
		var f2 = new SafeFloat(0f);
		var s2 = new SafeString("");
		i2.LoadOverwrite(i.Dump());
		f2.LoadOverwrite(f.Dump());
		s2.LoadOverwrite(s.Dump());
		Assert.Equal(new object[] { 42, 1.5f, "saved" }, new object[] { i2.Value, f2.Value, s2.Value });

		var dump = s.Dump();
		// With the stored sValue replaced, loading keeps the value the instance was built with.
		dump["sValue"] = Convert.ToBase64String(new byte[15]);
		var tampered = new SafeString("fallback");
		tampered.LoadOverwrite(dump);
		Assert.Equal("fallback", tampered.Value);
	}

	[Fact]
	public void ReactiveValueEmitsOnlyOnChange()
	{
		var value = new ReactiveValue<int>(1);
		var seen = new List<int>();
		var plain = 0;
		Action<int> onValue = v => seen.Add(v);
		Action onChange = () => plain++;
		// Pipe emits the current 1 at once, and setting 1 again emits nothing. On registered twice
		// counts once, so plain counts only the changes to 2 and 3.
		value.Pipe(onValue);
		value.On(onChange);
		value.On(onChange);
		value.Value = 1;
		value.Value = 2;
		value.Unlisten(onValue);
		value.Value = 3;
		Assert.Equal(new[] { 1, 2 }, seen);
		Assert.Equal(2, plain);
	}

	class Counter : SingletonPublisher<Counter>
	{
	}

	[Fact]
	public void PublishersAndSingletons()
	{
		var sources = new List<string>();
		var plain = 0;
		Action onChange = () => plain++;
		Counter.instance.AddChangeListener((string source) => sources.Add(source));
		Counter.instance.AddChangeListener(onChange);
		Counter.instance.NotifyChange("shop");
		Counter.instance.RemoveChangeListener(onChange);
		Counter.instance.NotifyChange();
		// NotifyChange without an argument passes a null source.
		Assert.Equal(new[] { "shop", null }, sources);
		Assert.Equal(1, plain);
		Counter.instance.ClearAllListeners();
		Counter.instance.NotifyChange();
		Assert.Equal(2, sources.Count);
		Assert.Same(SingletonInstance<List<int>>.instance, SingletonInstance<List<int>>.instance);
	}

	[Fact]
	public void SelectIndexFollowsUnnormalisedWeights()
	{
		// A fixed seed makes the draws repeatable. With weights 1, 0 and 3, index 1 is never
		// picked and index 2 comes up about three times as often as index 0. All-zero weights give
		// index 0.
		UnityEngine.Random.InitState(1);
		var counts = new int[3];
		for (var n = 0; n < 4000; n++)
		{
			counts[RandomUtility.SelectIndex(new[] { 1f, 0f, 3f })]++;
		}
		Assert.Equal(0, counts[1]);
		Assert.InRange(counts[2] / (float)counts[0], 2.6f, 3.4f);
		Assert.Equal(0, RandomUtility.SelectIndex(new[] { 0f, 0f }));
	}
}
