// Stand-in for Unity's legacy networking: WWW, WWWForm, Network.TestConnection, ConnectionTesterStatus.
// WWW does real HTTP (System.Net.Http) in the background; a coroutine yielding it waits until it is done.
// Only this machine is reachable: a request for any other host goes, with its path and query, to the
// server at GAME_SERVER_URL (the game's servers' stand-in); with no such setting it fails at once with
// "host not reachable". Network.TestConnection tells whether that server takes a connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction
	{
		private static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseProxy = false });
		private static readonly string[] s_LocalHosts = { "localhost", "127.0.0.1", "[::1]", "::1" };

		private volatile bool m_Done;
		private string m_Error;
		private byte[] m_Bytes = new byte[0];
		private Texture2D m_Texture;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

		// GET without post data, POST with it.
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri)) { Finish(null, "malformed URL"); return; }
			if (uri.IsFile) { ReadFile(uri); return; }
			if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) { Finish(null, "unsupported protocol"); return; }
			if (!IsLocal(uri)) uri = ToGameServer(uri);
			if (uri == null || !IsLocal(uri)) { Finish(null, "host not reachable"); return; }
			Task.Run(() => Send(uri, postData, headers));
		}

		internal static bool IsLocal(Uri uri) { return Array.IndexOf(s_LocalHosts, uri.Host.ToLowerInvariant()) >= 0; }

		/// <summary>The server at GAME_SERVER_URL, or null when the setting is missing.</summary>
		internal static Uri GameServer()
		{
			Uri server;
			return Uri.TryCreate(Environment.GetEnvironmentVariable("GAME_SERVER_URL"), UriKind.Absolute, out server) ? server : null;
		}

		// The same path and query on the game server: "https://host/a/b?c" gives GAME_SERVER_URL + "a/b?c".
		private static Uri ToGameServer(Uri uri)
		{
			Uri server = GameServer();
			return server == null ? null : new Uri(server.GetLeftPart(UriPartial.Path).TrimEnd('/') + uri.PathAndQuery);
		}

		private void ReadFile(Uri uri)
		{
			try { Finish(File.ReadAllBytes(uri.LocalPath), null); }
			catch (Exception e) { Finish(null, e.Message); }
		}

		private async Task Send(Uri uri, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
				if (postData != null) request.Content = new ByteArrayContent(postData);
				if (headers != null)
					foreach (var h in headers)
					{
						if (request.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
							request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						else
							request.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				using (var response = await s_Client.SendAsync(request))
				{
					var bytes = await response.Content.ReadAsByteArrayAsync();
					Finish(bytes, response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase);
				}
			}
			catch (Exception e)
			{
				Finish(null, "Cannot connect to destination host: " + e.Message);
			}
		}

		private void Finish(byte[] bytes, string error)
		{
			if (bytes != null) m_Bytes = bytes;
			m_Error = error;
			m_Done = true;
		}

		public override bool keepWaiting { get { return !m_Done; } }
		public bool isDone { get { return m_Done; } }
		public string error { get { return m_Done ? m_Error : null; } }
		public byte[] bytes { get { return m_Done ? m_Bytes : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }

		// The downloaded image (none after an error); bytes that are no image still give a (blank) texture.
		public Texture2D texture
		{
			get
			{
				if (!m_Done || m_Error != null) return null;
				if (m_Texture == null)
				{
					m_Texture = new Texture2D(2, 2);
					m_Texture.LoadImage(m_Bytes);
				}
				return m_Texture;
			}
		}

		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
	}

	// Fields as application/x-www-form-urlencoded, or multipart/form-data once binary data is added.
	public class WWWForm
	{
		private class Field { public string name, fileName, mimeType; public byte[] data; public bool binary; }

		private readonly List<Field> m_Fields = new List<Field>();
		private readonly string m_Boundary = "----WWWForm" + Guid.NewGuid().ToString("N");
		private bool m_Multipart;

		public void AddField(string fieldName, string value)
		{
			m_Fields.Add(new Field { name = fieldName, data = Encoding.UTF8.GetBytes(value ?? string.Empty) });
		}

		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			m_Multipart = true;
			m_Fields.Add(new Field { name = fieldName, data = contents ?? new byte[0], binary = true, fileName = fileName ?? fieldName + ".dat", mimeType = mimeType ?? "application/octet-stream" });
		}

		public Dictionary<string, string> headers
		{
			get
			{
				return new Dictionary<string, string>
				{
					{ "Content-Type", m_Multipart ? "multipart/form-data; boundary=" + m_Boundary : "application/x-www-form-urlencoded" }
				};
			}
		}

		public byte[] data
		{
			get
			{
				var ms = new MemoryStream();
				if (!m_Multipart)
				{
					var sb = new StringBuilder();
					foreach (var f in m_Fields)
					{
						if (sb.Length > 0) sb.Append('&');
						sb.Append(WWW.EscapeURL(f.name)).Append('=').Append(WWW.EscapeURL(Encoding.UTF8.GetString(f.data)));
					}
					return Encoding.UTF8.GetBytes(sb.ToString());
				}
				foreach (var f in m_Fields)
				{
					string head = "--" + m_Boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"" +
						(f.binary ? "; filename=\"" + f.fileName + "\"\r\nContent-Type: " + f.mimeType : "\r\nContent-Type: text/plain; charset=utf-8") + "\r\n\r\n";
					Write(ms, head);
					ms.Write(f.data, 0, f.data.Length);
					Write(ms, "\r\n");
				}
				Write(ms, "--" + m_Boundary + "--\r\n");
				return ms.ToArray();
			}
		}

		private static void Write(Stream s, string text)
		{
			var b = Encoding.UTF8.GetBytes(text);
			s.Write(b, 0, b.Length);
		}
	}

	public enum ConnectionTesterStatus { Error = -2, Undetermined = -1, PublicIPIsConnectable = 2 }

	public class Network
	{
		// The game's servers answer at GAME_SERVER_URL: connectable when a connection to it is taken.
		public static ConnectionTesterStatus TestConnection(bool forceTest)
		{
			Uri server = WWW.GameServer();
			if (server == null || !WWW.IsLocal(server)) return ConnectionTesterStatus.Error;
			try
			{
				using (var client = new System.Net.Sockets.TcpClient())
					return client.ConnectAsync(server.Host.Trim('[', ']'), server.Port).Wait(1000) && client.Connected
						? ConnectionTesterStatus.PublicIPIsConnectable : ConnectionTesterStatus.Error;
			}
			catch (Exception) { return ConnectionTesterStatus.Error; }
		}
	}
}
