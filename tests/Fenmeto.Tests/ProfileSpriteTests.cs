using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageWriteSharp;
using UnityEngine;
using Xunit;

public class ProfileSpriteTests : SceneTest
{
	// A PNG file of the size whose pixels are all the colour given; its file:// URL.
	static string WritePng(int width, int height, byte red)
	{
		var path = Path.Combine(Path.GetTempPath(), "fenmeto-profile-" + red + ".png");
		// For pixel i: red is the value given, green is x = i % width, blue is y = i / width, and
		// alpha is 255.
		var data = Enumerable.Range(0, width * height).SelectMany(i => new byte[] { red, (byte)(i % width), (byte)(i / width), 255 }).ToArray();
		using (var stream = File.Create(path))
		{
			new ImageWriter().WritePng(data, width, height, ColorComponents.RedGreenBlueAlpha, stream);
		}
		return new Uri(path).AbsoluteUri;
	}

	[Fact]
	public void FetchPacksDownloadedImagesIntoAtlasPages()
	{
		var manager = Create("profiles").AddComponent<ProfileSpriteManager>();
		manager.atlasWidth = 32;
		manager.atlasHeight = 32;
		manager.defaultProfileSprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
		Load(manager);
		var sprites = new List<Sprite>();
		var failures = 0;
		// An empty URL returns the default sprite straight away, with no download.
		manager.Fetch("friends", "", 12, 12, sprites.Add, () => failures++);
		Assert.Same(manager.defaultProfileSprite, sprites.Single());

		for (byte i = 1; i <= 5; i++)
		{
			// Image 1 is 24×12 but is requested at 12×12.
			manager.Fetch("friends", WritePng(i == 1 ? 24 : 12, 12, i), 12, 12, sprites.Add, () => failures++);
		}
		Frames(1);
		Assert.Equal(6, sprites.Count);
		var second = sprites[2];
		// The second image sits at x 13, after the first 12-pixel sprite and a one-pixel gap.
		Assert.Equal(new Rect(13, 0, 12, 12), second.rect);
		var atlas = second.texture.GetPixels32();
		// Row 3, column 5 of that sprite holds blue 8, which is source row 12 − 1 − 3. The rows
		// come out reversed.
		Assert.Equal(new Color32(2, 5, 8, 255), atlas[(int)second.rect.y * 32 + 3 * 32 + 13 + 5]);
		// Image 1 was halved in width, so atlas column 5 holds source column 10.
		Assert.Equal(new Color32(1, 10, 8, 255), sprites[1].texture.GetPixels32()[3 * 32 + 5]);
		Assert.Same(second.texture, sprites[4].texture);
		// The fifth image no longer fits the first page and is placed at the origin of a new page.
		Assert.NotSame(second.texture, sprites[5].texture);
		Assert.Equal(new Rect(0, 0, 12, 12), sprites[5].rect);

		manager.Fetch("friends", WritePng(12, 12, 2), 12, 12, sprites.Add, () => failures++);
		// Fetching a URL again returns the sprite it already made, at once.
		Assert.Same(second, sprites.Last());
		manager.Fetch("friends", "file:///nonexistent/avatar.png", 12, 12, sprites.Add, () => failures++);
		File.WriteAllText(Path.Combine(Path.GetTempPath(), "fenmeto-not-an-image.png"), "not an image");
		manager.Fetch("friends", new Uri(Path.Combine(Path.GetTempPath(), "fenmeto-not-an-image.png")).AbsoluteUri, 12, 12, sprites.Add, () => failures++);
		Frames(1);
		// A missing file and a file that is not an image each call the failure callback, and
		// neither adds a sprite.
		Assert.Equal(2, failures);
		Assert.Equal(7, sprites.Count);
	}
}
