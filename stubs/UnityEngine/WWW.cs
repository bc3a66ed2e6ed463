// Stand-ins for UnityEngine.WWW and WWWForm: real HTTP through HttpClient (GET, form POST with binary fields).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		internal List<(string field, byte[] data, string fileName, string mimeType)> files = new List<(string, byte[], string, string)>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		public void AddBinaryData(string fieldName, byte[] contents)
		{
			AddBinaryData(fieldName, contents, "file.dat", "application/octet-stream");
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName)
		{
			AddBinaryData(fieldName, contents, fileName, "application/octet-stream");
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			files.Add((fieldName, contents, fileName, mimeType));
		}

		// URL-encoded, or multipart once a binary field is in, as Unity sends it.
		internal HttpContent ToContent()
		{
			if (files.Count == 0) return new FormUrlEncodedContent(fields);
			MultipartFormDataContent m = new MultipartFormDataContent();
			foreach (KeyValuePair<string, string> kv in fields) m.Add(new StringContent(kv.Value), kv.Key);
			foreach (var f in files)
			{
				ByteArrayContent b = new ByteArrayContent(f.data ?? new byte[0]);
				b.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(f.mimeType);
				m.Add(b, f.field, f.fileName);
			}
			return m;
		}
	}

	public class WWW : YieldInstruction, IDisposable
	{
		static HttpClient client;

		string urlText;
		Task task;
		byte[] body;
		string errorText;
		Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		AssetBundle bundle;
		Texture2D tex;

		static HttpClient Client()
		{
			if (client != null) return client;
			HttpClientHandler h = new HttpClientHandler();
			// The resource server's HTTPS: its own certificate, given by the player, is trusted.
			h.ServerCertificateCustomValidationCallback = (msg, cert, chain, errors) =>
				errors == SslPolicyErrors.None || (EngineLoop.trustedCertificate != null && cert != null
					&& cert.Thumbprint == EngineLoop.trustedCertificate.Thumbprint);
			client = new HttpClient(h);
			client.Timeout = TimeSpan.FromSeconds(60);
			return client;
		}

		public WWW(string url)
		{
			urlText = url;
			Start(new HttpRequestMessage(HttpMethod.Get, url));
		}

		public WWW(string url, WWWForm form)
		{
			urlText = url;
			HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, url);
			req.Content = form.ToContent();
			Start(req);
		}

		WWW()
		{
		}

		void Start(HttpRequestMessage req)
		{
			task = Send(req);
			EngineLoop.AddRequest(task);
		}

		async Task Send(HttpRequestMessage req)
		{
			try
			{
				HttpResponseMessage res = await Client().SendAsync(req).ConfigureAwait(false);
				Dictionary<string, string> h = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				foreach (var kv in res.Headers) h[kv.Key] = string.Join(",", kv.Value);
				foreach (var kv in res.Content.Headers) h[kv.Key] = string.Join(",", kv.Value);
				h["STATUS"] = "HTTP/1.1 " + (int)res.StatusCode + " " + res.ReasonPhrase;
				body = await res.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
				headers = h;
				if (!res.IsSuccessStatusCode) errorText = (int)res.StatusCode + " " + res.ReasonPhrase;
			}
			catch (Exception e)
			{
				body = new byte[0];
				errorText = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
		}

		// No asset bundles on the player: the "download" is done at once and holds a bundle of blank assets.
		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			WWW w = new WWW();
			w.urlText = url;
			w.body = new byte[0];
			w.bundle = new AssetBundle();
			w.bundle.name = url;
			w.task = Task.CompletedTask;
			return w;
		}

		public string url
		{
			get { return urlText; }
		}

		public bool isDone
		{
			get { return task.IsCompleted; }
		}

		public string error
		{
			get { return isDone ? errorText : null; }
		}

		public byte[] bytes
		{
			get { return isDone ? body : new byte[0]; }
		}

		public int size
		{
			get { return bytes.Length; }
		}

		public string text
		{
			get { return System.Text.Encoding.UTF8.GetString(bytes); }
		}

		public Dictionary<string, string> responseHeaders
		{
			get { return isDone ? headers : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); }
		}

		public Texture2D texture
		{
			get
			{
				// Made on the first read and reused, unlike Unity, which makes a new texture on
				// each read.
				if (tex == null)
				{
					tex = new Texture2D(2, 2);
					tex.LoadImage(bytes);
				}
				return tex;
			}
		}

		public AssetBundle assetBundle
		{
			get { return bundle; }
		}

		/// <summary>
		/// Does nothing, so a running request goes on; Unity's Dispose aborts a download still in
		/// progress.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
