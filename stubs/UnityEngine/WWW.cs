// Stand-in for the Unity engine (the host): WWW and WWWForm. The request is made in the constructor:
// http(s) through HttpClient (a form is posted as multipart), file:// read from disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
	public sealed class WWW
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

		public string error { get; private set; }
		public byte[] bytes { get; private set; }

		public string text
		{
			get { return Encoding.UTF8.GetString(bytes); }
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
