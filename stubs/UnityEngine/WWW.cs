// Stand-in for the Unity engine (the host): WWW and WWWForm. The request is made in the constructor:
// http(s) through HttpClient (a form is posted as multipart), file:// read from disk; `texture` decodes
// the bytes with StbImageSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		static readonly HttpClient client_ = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

		public WWW(string url) : this(url, null)
		{
		}

		public WWW(string url, WWWForm form)
		{
			try
			{
				if (url.StartsWith("file://"))
				{
					bytes = File.ReadAllBytes(new Uri(url).LocalPath);
					return;
				}
				// Blocks until the response is in, unlike Unity's WWW, which returns at once and
				// fills in as the download proceeds.
				var response = form == null ? client_.GetAsync(url).Result : client_.PostAsync(url, form.ToContent()).Result;
				bytes = response.Content.ReadAsByteArrayAsync().Result;
				if (!response.IsSuccessStatusCode)
				{
					error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				bytes = new byte[0];
				error = e.GetBaseException().Message;
			}
		}

		// The response is read in the constructor; nothing is left to release.
		public void Dispose()
		{
		}

		public string error { get; private set; }
		public byte[] bytes { get; private set; }

		public string text
		{
			get { return Encoding.UTF8.GetString(bytes); }
		}

		// The image, row 0 at the bottom as in Unity; null when the bytes are not an image.
		public Texture2D texture
		{
			get
			{
				StbImageSharp.ImageResult image;
				try
				{
					image = StbImageSharp.ImageResult.FromMemory(bytes, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
				}
				catch (Exception)
				{
					return null;
				}
				var pixels = new Color32[image.Width * image.Height];
				for (var i = 0; i < pixels.Length; i++)
				{
					var source = ((image.Height - 1 - i / image.Width) * image.Width + i % image.Width) * 4;
					pixels[i] = new Color32(image.Data[source], image.Data[source + 1], image.Data[source + 2], image.Data[source + 3]);
				}
				var result = new Texture2D(image.Width, image.Height);
				result.SetPixels32(pixels);
				return result;
			}
		}
	}

	public sealed class WWWForm
	{
		readonly List<(string name, string value, byte[] data)> fields_ = new List<(string, string, byte[])>();

		public void AddField(string fieldName, string value)
		{
			fields_.Add((fieldName, value, null));
		}

		public void AddBinaryData(string fieldName, byte[] contents)
		{
			fields_.Add((fieldName, null, contents));
		}

		internal HttpContent ToContent()
		{
			var content = new MultipartFormDataContent();
			foreach (var field in fields_)
			{
				if (field.data != null)
				{
					content.Add(new ByteArrayContent(field.data), field.name, "file.dat");
				}
				else
				{
					content.Add(new StringContent(field.value), field.name);
				}
			}
			return content;
		}
	}
}
