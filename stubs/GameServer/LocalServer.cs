// Stand-in for the game's servers (the profile server behind ServerConfig.uServer, the banner
// server, the Polo server and the remote log): a small HTTP server on 127.0.0.1 that keeps
// everything under one data folder. The engine's WWW sends it every request for another host,
// with its path and query, so the paths are the game's own.
//   POST with a "mode" field (ServerDataTransfer / zipLoader):
//     SAVE (Id, file)  stores the uploaded profile under its Id                -> "ok"
//     LOAD (PLAYER)    the stored profile's bytes, or "-" when there is none
//     GetPlayerId (Id) "serverTime:saveTime:level" (unix seconds), or "-" when there is none
//     KILL (PLAYER)    deletes the stored profile                              -> "ok"
//     GETLINK (PLAYER) the URL the stored profile can be fetched from, or ""
//   any other POST (banner events, remote config reports) is appended to reports.txt -> "ok"
//   GET .../exec (the remote log's script): its fields, one line appended to remotelog.txt -> "ok"
//   any other GET: the file at the same path under the data folder (banner list and pictures,
//   polo/check.php, ...), or 404.
// The request signature ("code") is not checked: every request is accepted.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameServer
{
    public sealed class LocalServer
    {
        private const string ProfileFolder = "profiles";

        private readonly HttpListener listener = new HttpListener();
        private readonly object sync = new object();
        private Thread thread;

        public int Port { get; private set; }

        /// <summary>
        /// The base URL, e.g. http://127.0.0.1:8580/ — the value for GAME_SERVER_URL.
        /// </summary>
        public string Url { get; private set; }

        public string DataFolder { get; private set; }

        /// <summary>
        /// The server this process started last, or null.
        /// </summary>
        public static LocalServer Current { get; private set; }

        /// <summary>
        /// Starts answering on 127.0.0.1:port (0 picks a free port) from the given folder.
        /// </summary>
        public static LocalServer Start(int port, string dataFolder)
        {
            LocalServer server = new LocalServer();
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            server.Port = port;
            server.Url = "http://127.0.0.1:" + port + "/";
            server.DataFolder = Path.GetFullPath(dataFolder).TrimEnd(Path.DirectorySeparatorChar);
            Directory.CreateDirectory(server.DataFolder);
            server.listener.Prefixes.Add(server.Url);
            server.listener.Start();
            server.thread = new Thread(server.Run) { IsBackground = true, Name = "GameServer" };
            server.thread.Start();
            Current = server;
            return server;
        }

        public void Stop()
        {
            if (!listener.IsListening) return;
            listener.Stop();
            listener.Close();
            thread.Join(1000);
        }

        private void Run()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    lock (sync)
                    {
                        Handle(context);
                    }
                }
                catch (Exception e)
                {
                    try
                    {
                        Answer(context.Response, 500, Encoding.UTF8.GetBytes(e.Message));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void Handle(HttpListenerContext _context)
        {
            HttpListenerRequest request = _context.Request;
            HttpListenerResponse response = _context.Response;
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/');

            if (request.HttpMethod == "POST")
            {
                byte[] body;
                using (MemoryStream buffer = new MemoryStream())
                {
                    request.InputStream.CopyTo(buffer);
                    body = buffer.ToArray();
                }
                Dictionary<string, byte[]> fields = Form.Parse(request.ContentType, body);
                if (fields.ContainsKey("mode"))
                {
                    Answer(response, 200, Profile(fields));
                }
                else
                {
                    Record("reports.txt", path, fields);
                    Answer(response, 200, Text("ok"));
                }
                return;
            }

            if (path.EndsWith("/exec", StringComparison.Ordinal))
            {
                Record("remotelog.txt", path, Form.Parse(null, Encoding.UTF8.GetBytes(request.Url.Query.TrimStart('?'))));
                Answer(response, 200, Text("ok"));
                return;
            }

            string file = Path.GetFullPath(Path.Combine(DataFolder, path));
            if (file.StartsWith(DataFolder + Path.DirectorySeparatorChar, StringComparison.Ordinal) && File.Exists(file))
            {
                Answer(response, 200, File.ReadAllBytes(file));
            }
            else
            {
                Answer(response, 404, Text("not found"));
            }
        }

        /// <summary>
        /// Appends one line to the file: the path and the fields (line breaks written as \n).
        /// </summary>
        private void Record(string _file, string _path, Dictionary<string, byte[]> _fields)
        {
            StringBuilder line = new StringBuilder(_path);
            foreach (KeyValuePair<string, byte[]> field in _fields)
            {
                line.Append(' ').Append(field.Key).Append('=').Append(Encoding.UTF8.GetString(field.Value).Replace("\r", "").Replace("\n", "\\n"));
            }
            File.AppendAllText(Path.Combine(DataFolder, _file), line.Append('\n').ToString());
        }

        private byte[] Profile(Dictionary<string, byte[]> _fields)
        {
            string mode = Field(_fields, "mode");
            switch (mode)
            {
                case "SAVE":
                {
                    string name = FileName(Field(_fields, "Id"));
                    Directory.CreateDirectory(Path.Combine(DataFolder, ProfileFolder));
                    byte[] data;
                    _fields.TryGetValue("file", out data);
                    File.WriteAllBytes(ProfilePath(name, ".zip"), data ?? new byte[0]);
                    File.WriteAllText(ProfilePath(name, ".txt"), Now() + ":" + LevelOf(_fields));
                    return Text("ok");
                }
                case "LOAD":
                {
                    string zip = ProfilePath(FileName(Field(_fields, "PLAYER")), ".zip");
                    return File.Exists(zip) ? File.ReadAllBytes(zip) : Text("-");
                }
                case "GetPlayerId":
                {
                    string info = ProfilePath(FileName(Field(_fields, "Id")), ".txt");
                    return File.Exists(info) ? Text(Now() + ":" + File.ReadAllText(info)) : Text("-");
                }
                case "KILL":
                {
                    string name = FileName(Field(_fields, "PLAYER"));
                    File.Delete(ProfilePath(name, ".zip"));
                    File.Delete(ProfilePath(name, ".txt"));
                    return Text("ok");
                }
                case "GETLINK":
                {
                    string name = FileName(Field(_fields, "PLAYER"));
                    return File.Exists(ProfilePath(name, ".zip"))
                        ? Text(Url + ProfileFolder + "/" + name + ".zip")
                        : Text(string.Empty);
                }
                default:
                    return Text("unknown mode " + mode);
            }
        }

        private string ProfilePath(string _name, string _extension)
        {
            return Path.Combine(DataFolder, ProfileFolder, _name + _extension);
        }

        private static string LevelOf(Dictionary<string, byte[]> _fields)
        {
            int level;
            return int.TryParse(Field(_fields, "LEVEL"), NumberStyles.Integer, CultureInfo.InvariantCulture, out level)
                ? level.ToString(CultureInfo.InvariantCulture)
                : "0";
        }

        private static string Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A player id as a file name: letters, digits, '-' and '_' stay; any other id is written
        /// as the hex of its UTF-8 bytes.
        /// </summary>
        private static string FileName(string _id)
        {
            if (string.IsNullOrEmpty(_id)) return "_";
            foreach (char c in _id)
            {
                if (!(c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z' || c >= '0' && c <= '9' || c == '-' || c == '_'))
                {
                    return "x" + Convert.ToHexString(Encoding.UTF8.GetBytes(_id));
                }
            }
            return _id;
        }

        private static string Field(Dictionary<string, byte[]> _fields, string _name)
        {
            byte[] value;
            return _fields.TryGetValue(_name, out value) ? Encoding.UTF8.GetString(value) : string.Empty;
        }

        private static byte[] Text(string _text)
        {
            return Encoding.UTF8.GetBytes(_text);
        }

        private static void Answer(HttpListenerResponse _response, int _status, byte[] _body)
        {
            _response.StatusCode = _status;
            _response.ContentLength64 = _body.Length;
            _response.OutputStream.Write(_body, 0, _body.Length);
            _response.OutputStream.Close();
        }

        /// <summary>
        /// Reads a posted form: multipart/form-data or application/x-www-form-urlencoded.
        /// </summary>
        private static class Form
        {
            public static Dictionary<string, byte[]> Parse(string _contentType, byte[] _body)
            {
                Dictionary<string, byte[]> fields = new Dictionary<string, byte[]>();
                string type = _contentType ?? string.Empty;
                string boundary = Parameter(type, "boundary");
                if (type.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(boundary))
                {
                    Multipart(_body, boundary, fields);
                }
                else
                {
                    foreach (string pair in Encoding.UTF8.GetString(_body).Split('&'))
                    {
                        if (pair.Length == 0) continue;
                        int eq = pair.IndexOf('=');
                        string key = Decode(eq < 0 ? pair : pair.Substring(0, eq));
                        string value = eq < 0 ? string.Empty : Decode(pair.Substring(eq + 1));
                        fields[key] = Encoding.UTF8.GetBytes(value);
                    }
                }
                return fields;
            }

            private static string Decode(string _text)
            {
                return Uri.UnescapeDataString(_text.Replace('+', ' '));
            }

            /// <summary>
            /// A parameter of a header value, e.g. boundary in "multipart/form-data; boundary=x".
            /// </summary>
            private static string Parameter(string _header, string _name)
            {
                foreach (string part in _header.Split(';'))
                {
                    string p = part.Trim();
                    if (p.StartsWith(_name + "=", StringComparison.OrdinalIgnoreCase))
                    {
                        return p.Substring(_name.Length + 1).Trim('"');
                    }
                }
                return null;
            }

            private static void Multipart(byte[] _body, string _boundary, Dictionary<string, byte[]> _fields)
            {
                byte[] delimiter = Encoding.ASCII.GetBytes("--" + _boundary);
                byte[] headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
                int start = IndexOf(_body, delimiter, 0);
                while (start >= 0)
                {
                    int partStart = start + delimiter.Length;
                    // "--" after the delimiter closes the body.
                    if (partStart + 1 < _body.Length && _body[partStart] == '-' && _body[partStart + 1] == '-') break;
                    int next = IndexOf(_body, delimiter, partStart);
                    if (next < 0) break;
                    int headersEnd = IndexOf(_body, headerEnd, partStart);
                    if (headersEnd > 0 && headersEnd < next)
                    {
                        string headers = Encoding.UTF8.GetString(_body, partStart, headersEnd - partStart);
                        string name = null;
                        foreach (string header in headers.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            if (header.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase))
                            {
                                name = Parameter(header.Substring(header.IndexOf(':') + 1), "name");
                            }
                        }
                        int contentStart = headersEnd + headerEnd.Length;
                        // The content ends before the CRLF that precedes the next delimiter.
                        int contentEnd = next - 2;
                        if (name != null && contentEnd >= contentStart)
                        {
                            byte[] content = new byte[contentEnd - contentStart];
                            Array.Copy(_body, contentStart, content, 0, content.Length);
                            _fields[name] = content;
                        }
                    }
                    start = next;
                }
            }

            private static int IndexOf(byte[] _data, byte[] _pattern, int _from)
            {
                for (int i = _from; i <= _data.Length - _pattern.Length; i++)
                {
                    int j = 0;
                    while (j < _pattern.Length && _data[i + j] == _pattern[j]) j++;
                    if (j == _pattern.Length) return i;
                }
                return -1;
            }
        }
    }
}
