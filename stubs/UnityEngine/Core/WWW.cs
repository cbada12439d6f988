// Stand-in for UnityEngine's WWW and WWWForm (Unity is not available here): file reads at once, http(s) to the score server stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		private readonly byte[] data;

		public WWW(string url) : this(url, null)
		{
		}

		/// <summary>A file:// address or a plain path is read now; an http(s) address is posted to the score server stand-in.</summary>
		public WWW(string url, byte[] postData)
		{
			this.url = url;
			try
			{
				if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
				{
					string reply = ScoreServer.ScoreServerStandIn.Post(url, postData);
					data = Encoding.UTF8.GetBytes(reply ?? "");
				}
				else
				{
					string path = url;
					if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
					{
						path = Uri.UnescapeDataString(path.Substring("file://".Length));
					}
					data = File.ReadAllBytes(path);
				}
			}
			catch (Exception e)
			{
				data = new byte[0];
				error = e.Message;
			}
		}

		public string url { get; private set; }

		public string error { get; private set; }

		public bool isDone
		{
			get { return true; }
		}

		public byte[] bytes
		{
			get { return data; }
		}

		public string text
		{
			get
			{
				using (StreamReader reader = new StreamReader(new MemoryStream(data), Encoding.UTF8, true))
				{
					return reader.ReadToEnd();
				}
			}
		}

		/// <summary>A new texture decoded from the data, as each call in Unity gives.</summary>
		public Texture2D texture
		{
			get
			{
				Texture2D tex = new Texture2D(2, 2);
				tex.LoadImage(data);
				return tex;
			}
		}

		public void Dispose()
		{
		}
	}

	public class WWWForm
	{
		private readonly List<string> fields = new List<string>();

		public void AddField(string fieldName, string value)
		{
			AddField(fieldName, value, Encoding.UTF8);
		}

		public void AddField(string fieldName, string value, Encoding e)
		{
			fields.Add(Escape(fieldName, e) + "=" + Escape(value ?? "", e));
		}

		private static string Escape(string s, Encoding e)
		{
			StringBuilder sb = new StringBuilder();
			foreach (byte b in e.GetBytes(s))
			{
				char c = (char)b;
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '~')
				{
					sb.Append(c);
				}
				else if (c == ' ')
				{
					sb.Append('+');
				}
				else
				{
					sb.Append('%').Append(((int)b).ToString("X2"));
				}
			}
			return sb.ToString();
		}

		/// <summary>The fields as an application/x-www-form-urlencoded body.</summary>
		public byte[] data
		{
			get { return Encoding.UTF8.GetBytes(string.Join("&", fields)); }
		}
	}
}
