/*
 * Builds what the scene would hold: an ObjectPool with background, popup and spinner prefabs, and
 * a PopupSystem with the id Overlay. It then checks how popups stack, return to the pool, get
 * dismissed, and share one spinner. Objects are created inactive and woken with Load once their
 * fields are set. The first test also redirects Console.Error so it can count the logger's debug
 * lines for opening and closing popups.
 */
using System;
using System.Collections;
using System.IO;
using Backpack;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PopupTests : SceneTest
{
	public class ShopPopup : Popup<ShopPopup, DefaultPopupProp>
	{
	}

	class Waiter : MonoBehaviour
	{
		public bool done;

		public IEnumerator Wait(Coroutine coroutine)
		{
			// done is set only after the awaited coroutine finishes, which lets the test see when
			// WaitForPopups completes.
			yield return coroutine;
			done = true;
		}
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

	// The Overlay popup system and the pool with its prefabs, as the scene holds them.
	static PopupSystem LoadPopupScene()
	{
		var spinner = Prefab("Spinner", typeof(Canvas), typeof(CanvasScaler), typeof(Spinner));
		var layer = Create("Layer", spinner.transform);
		layer.SetActive(true);
		var action = layer.AddComponent<SpinnerAction>();
		action.canvasGroup = layer.AddComponent<CanvasGroup>();
		action.spinner = new GameObject("Icon").transform;
		action.spinner.SetParent(layer.transform, false);
		// spinnerLayer is private, so it is assigned by reflection, as scene loading would do.
		Set(spinner.GetComponent<Spinner>(), "spinnerLayer", action);
		var pool = Create("ObjectPool").AddComponent<ObjectPool>();
		// The prefab names are the keys the code looks up, such as "ShopPopup" in OpenPopup and
		// GetObjectForType.
		pool.prefabs = new[] { Prefab("PopupBackground", typeof(Image)), Prefab("ShopPopup", typeof(Canvas), typeof(CanvasScaler), typeof(ShopPopup)), spinner };
		Load(pool);
		var popupSystem = Create("Overlay").AddComponent<PopupSystem>();
		popupSystem.id = "Overlay";
		return Load(popupSystem);
	}

	[Fact]
	public void PopupsStackWithBackgroundsAndGoBackToThePool()
	{
		var popups = LoadPopupScene();
		var config = ScriptableObject.CreateInstance<GameConfig>();
		Locator.Register(config);
		var logger = Create("logger").AddComponent<RemoteLogger.Logger>();
		// debugMode makes the logger write its events to Console.Error, which is captured just
		// below and counted at the end of the test.
		logger.debugMode = true;
		Load(logger);
		var log = new StringWriter();
		var stderr = Console.Error;
		Console.SetError(log);

		var shop = popups.OpenPopup("ShopPopup", new DefaultPopupProp());
		// Opening by name and through the generic Create and Open both go through one stack, which
		// gives two ShopPopups.
		var top = ShopPopup.Create(popups).Open().Popup;
		Assert.Equal(2, popups.PopupCount);
		Assert.Same(top, popups.TopPopup);
		Assert.Same(shop, popups.FindPopup<ShopPopup>());
		Assert.True(popups.IsPopupOpen("ShopPopup"));
		// Each popup pushed sits nearer the camera: the first at 70, the second at 60.
		Assert.Equal(new[] { 70f, 60f }, new[] { shop.GetComponent<Canvas>().planeDistance, top.GetComponent<Canvas>().planeDistance });
		var background = top.transform.GetChild(0).GetComponent<Image>();
		// The background starts fully transparent and reaches 0.75 alpha within three 0.1 s
		// frames.
		Assert.Equal(0f, background.color.a);
		Frames(3);
		Assert.Equal(0.75f, background.color.a);

		popups.PopPopup();
		Assert.Equal(1, popups.PopupCount);
		Assert.False(top.gameObject.activeSelf);
		Assert.Same(ObjectPool.Default.transform, background.transform.parent);
		// The pool holds one ShopPopup, the popped one, so the next request for that type returns
		// null.
		Assert.Same(top.gameObject, ObjectPool.Default.GetObjectForType("ShopPopup", true, false));
		Assert.Null(ObjectPool.Default.GetObjectForType("ShopPopup", true, false));

		var dismissed = 0;
		popups.OpenAndWaitPopup("ShopPopup", new DefaultPopupProp(), () => dismissed++);
		var waiter = Load(Create("waiter").AddComponent<Waiter>());
		waiter.StartCoroutine(waiter.Wait(popups.WaitForPopups()));
		// Dismissing a lower popup while others remain open neither fires the callback nor
		// finishes the wait.
		shop.Dismiss(true);
		Frames(2);
		Assert.Equal(0, dismissed + (waiter.done ? 1 : 0));
		popups.DismissAll();
		Frames(2);
		Assert.Equal(1, dismissed);
		Assert.True(waiter.done);
		Assert.Equal(0, popups.PopupCount);
		// The three opens are shop, top and the OpenAndWait popup. The three closes come from
		// PopPopup, Dismiss and DismissAll. Split(...).Length - 1 counts how often each string
		// occurs.
		Assert.Equal(3, log.ToString().Split("action: open_popup").Length - 1);
		Assert.Equal(3, log.ToString().Split("action: close_popup").Length - 1);
		Console.SetError(stderr);
	}

	[Fact]
	public void SpinnerIsSharedCountedAndFades()
	{
		var popups = LoadPopupScene();
		var first = Spinner.Open(0.2f);
		// Both handles share one spinner popup, so only one popup is counted.
		var second = Spinner.Open();
		Assert.Equal(1, popups.PopupCount);
		var layer = popups.TopPopup.transform.GetChild(1).GetComponent<SpinnerAction>();
		Frames(1);
		Assert.Equal(0f, layer.canvasGroup.alpha);
		// After one frame the icon has turned so its x axis points to (0.87, -0.5), that is cos
		// 30° and -sin 30°. Rounding to two decimals makes the float comparison exact.
		Assert.Equal(new Vector3(0.87f, -0.5f, 0f), Round(layer.spinner.rotation * new Vector3(1f, 0f, 0f)));
		Frames(7);
		Assert.Equal(1f, layer.canvasGroup.alpha);

		first.Dispose();
		// A second Dispose on the same handle does not count again, so the spinner stays while the
		// other handle is held.
		first.Dispose();
		Frames(10);
		Assert.Equal(1, popups.PopupCount);
		second.Dispose();
		Frames(3);
		// Once the last handle is disposed the spinner fades out: alpha 0.4 after three frames,
		// and the popup is gone three frames later.
		Assert.Equal(0.4f, layer.canvasGroup.alpha, 3);
		Frames(3);
		Assert.Equal(0, popups.PopupCount);
	}

	static Vector3 Round(Vector3 v)
	{
		return new Vector3((float)Math.Round(v.x, 2), (float)Math.Round(v.y, 2), (float)Math.Round(v.z, 2));
	}
}
