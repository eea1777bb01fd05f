// Stand-in for the Unity engine: WWW and WWWForm. Real HTTP through HttpClient (GET, or POST when
// there is a body), done in the background; isDone turns true when the reply is in, and a WWW can be
// yielded from a coroutine to wait for it. file:// addresses are read from disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();

		public WWWForm() { }

		public void AddField(string fieldName, string value) { m_fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		/// <summary>The form url-encoded, as it is posted.</summary>
		public byte[] data
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, string> f in m_fields)
				{
					if (sb.Length > 0) sb.Append('&');
					sb.Append(WWW.EscapeURL(f.Key)).Append('=').Append(WWW.EscapeURL(f.Value));
				}
				return Encoding.UTF8.GetBytes(sb.ToString());
			}
		}

		public Dictionary<string, string> headers
		{
			get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
		}
	}

	public sealed class WWW : IDisposable, IWaitable
	{
		static readonly HttpClient sm_client = new HttpClient();

		readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
		volatile bool m_done;
		byte[] m_bytes = new byte[0];
		string m_error;

		public WWW(string url) : this(url, (byte[])null, null) { }
		public WWW(string url, WWWForm form) : this(url, form != null ? form.data : null, form != null ? form.headers : null) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			Task.Run(() => Fetch(url, postData, headers));
		}

		public string url { get; private set; }
		public bool isDone { get { return m_done; } }
		public float progress { get { return m_done ? 1f : 0f; } }
		/// <summary>Null on success; otherwise why the request failed (for an HTTP error, "code reason").</summary>
		public string error { get { return m_done ? m_error : null; } }
		public byte[] bytes { get { return m_done ? m_bytes : new byte[0]; } }

		public string text
		{
			get
			{
				if (!m_done) return "";
				byte[] b = m_bytes;
				int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(b, skip, b.Length - skip);
			}
		}

		/// <summary>A new texture from the downloaded image bytes (size from a PNG header).</summary>
		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				t.LoadImage(bytes);
				return t;
			}
		}

		bool IWaitable.KeepWaiting { get { return !m_done; } }

		async Task Fetch(string a_url, byte[] a_post, Dictionary<string, string> a_headers)
		{
			try
			{
				if (a_url != null && a_url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				{
					m_bytes = File.ReadAllBytes(new Uri(a_url).LocalPath);
					return;
				}
				using (HttpRequestMessage request = new HttpRequestMessage(a_post != null ? HttpMethod.Post : HttpMethod.Get, a_url))
				{
					if (a_post != null)
					{
						request.Content = new ByteArrayContent(a_post);
					}
					if (a_headers != null)
					{
						foreach (KeyValuePair<string, string> h in a_headers)
						{
							if (request.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
							{
								request.Content.Headers.Remove(h.Key);
								request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
							}
							else
							{
								request.Headers.TryAddWithoutValidation(h.Key, h.Value);
							}
						}
					}
					using (HttpResponseMessage response = await sm_client.SendAsync(request, m_cancel.Token).ConfigureAwait(false))
					{
						m_bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
						if (!response.IsSuccessStatusCode)
						{
							m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
						}
					}
				}
			}
			catch (Exception e)
			{
				m_error = e is OperationCanceledException ? "Aborted" : e.GetBaseException().Message;
			}
			finally
			{
				m_done = true;
			}
		}

		public void Dispose() { if (!m_done) m_cancel.Cancel(); }

		/// <summary>Form-style escaping: a space becomes '+', other reserved characters %XX of their UTF-8 bytes.</summary>
		public static string EscapeURL(string s) { return s == null ? null : WebUtility.UrlEncode(s); }
	}
}
