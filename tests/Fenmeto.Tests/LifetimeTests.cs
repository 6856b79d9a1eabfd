/*
 * Checks scene lifetime helpers. PermanentObject keeps the first object loaded under a key, a
 * SingletonBehaviour subclass inits once and finalizes with its instance, and SplinePath maps
 * progress to positions along its children.
 */
using UnityEngine;
using Xunit;

public class LifetimeTests : SceneTest
{
	public class GameManager : SingletonBehaviour<GameManager>
	{
		public int inits;
		/// <summary>
		/// This is static, so the count outlives both destroyed instances.
		/// </summary>
		public static int finalized;

		protected override void OnInit()
		{
			inits++;
		}

		protected override void OnFinalize()
		{
			finalized++;
		}
	}

	[Fact]
	public void PermanentObjectKeepsTheFirstOfAKey()
	{
		var first = Create("first").AddComponent<PermanentObject>();
		first.permanentKey = "lifetime-test";
		Load(first);
		var second = Create("second").AddComponent<PermanentObject>();
		second.permanentKey = "lifetime-test";
		Load(second);
		Assert.True(first != null);
		Assert.True(second == null);
	}

	[Fact]
	public void SingletonInitsOnceAndFinalizesOnDestroy()
	{
		var manager = Load(Create("manager").AddComponent<GameManager>());
		Assert.Same(manager, GameManager.instance);
		var second = Load(Create("second").AddComponent<GameManager>());
		Assert.Same(manager, GameManager.instance);
		Assert.Equal(new[] { 1, 0 }, new[] { manager.inits, second.inits });
		Object.Destroy(second.gameObject);
		Object.Destroy(manager.gameObject);
		Assert.Equal(1, GameManager.finalized);
		Assert.Null(GameManager.instance);
	}

	[Fact]
	public void SplinePathWalksThroughItsPointsByLength()
	{
		var path = Create("path").AddComponent<SplinePath>();
		for (var i = 0; i < 16; i++)
		{
			Create("p" + i, path.transform).transform.localPosition = new Vector3(i, 0f, 0f);
		}
		Load(path);
		Frames(1);
		// The walked span runs from x 1 to x 14, a length of 13. Progress 0.5 gives 1 + 6.5 = 7.5,
		// and the fourth child, at x 3, lies (3 − 1) / 13 = 2/13 along it.
		Assert.Equal(new Vector3(1f, 0f, 0f), path.ComputeWorldPosition(0f));
		Assert.Equal(new Vector3(7.5f, 0f, 0f), path.ComputeWorldPosition(0.5f));
		Assert.Equal(new Vector3(14f, 0f, 0f), path.ComputeWorldPosition(1f));
		Assert.Equal(2f / 13f, path.ComputeProgressOf(path.transform.GetChild(3)), 4);
		path.Test();
		Assert.Equal(1f, path.ComputeProgressOf(path.transform.GetChild(15)), 4);
	}
}
