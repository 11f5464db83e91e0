// Stand-in of the practice's web API: listener, request parsing, replies and JSON helpers (routes are in Routes.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;

namespace ApiServer
{
    /// <summary>
    /// Answers the app's web calls from a JSON state (loaded from the data file) and changes that
    /// state on POST/PUT/DELETE. Requests run concurrently; handlers take <see cref="SyncRoot"/>.
    /// </summary>
    public partial class StandInServer : IDisposable
    {
        public const string V1 = "/api/v1";
        public const string LV = "/app/v1";

        HttpListener listener;

        /// <summary>The current state. Lock <see cref="SyncRoot"/> while reading it during requests.</summary>
        public JsonObject Data { get; }

        public object SyncRoot { get; } = new object();

        /// <summary>Uploaded files by the path they are served at (e.g. a practitioner's picture).</summary>
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();

        /// <summary>"METHOD /path" of every request, in arrival order.</summary>
        public List<string> Requests { get; } = new List<string>();

        /// <summary>The clock used for "future" slots; tests may replace it.</summary>
        public Func<DateTime> Now { get; set; } = () => DateTime.Now;

        public Action<string> Log { get; set; }

        public int Port { get; private set; }

        public string BaseUrl => "http://127.0.0.1:" + Port;

        public StandInServer(string dataFile) : this(LoadData(dataFile)) { }

        public StandInServer(JsonObject data)
        {
            Data = data ?? new JsonObject();
            AddRoutes();
        }

        /// <summary>
        /// Reads a data file. String values may hold "{today+N}" or "{workday+N}" (the N-th Monday to
        /// Friday from today; N may be negative), replaced by that date as yyyy-MM-dd.
        /// </summary>
        public static JsonObject LoadData(string file)
        {
            var text = Regex.Replace(File.ReadAllText(file), @"\{(today|workday)([+-]\d+)?\}", m =>
            {
                int n = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0;
                var d = DateTime.Today;
                if (m.Groups[1].Value == "today") d = d.AddDays(n);
                else for (int step = Math.Sign(n), left = Math.Abs(n); left > 0;)
                {
                    d = d.AddDays(step);
                    if (d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday) left--;
                }
                return d.ToString("yyyy-MM-dd");
            });
            return JsonNode.Parse(text).AsObject();
        }

        /// <summary>Starts listening on http://127.0.0.1:port/ (0 = a free port) and returns the port.</summary>
        public int Start(int port = 0)
        {
            for (int attempt = 0; ; attempt++)
            {
                int p = port != 0 ? port : FreePort();
                var l = new HttpListener();
                l.Prefixes.Add($"http://127.0.0.1:{p}/");
                try { l.Start(); }
                catch (HttpListenerException) when (port == 0 && attempt < 5) { l.Close(); continue; }
                listener = l;
                Port = p;
                _ = Task.Run(AcceptLoop);
                return p;
            }
        }

        public void Stop()
        {
            var l = listener;
            listener = null;
            try { l?.Close(); } catch (ObjectDisposedException) { }
        }

        public void Dispose() => Stop();

        static int FreePort()
        {
            var t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            int p = ((IPEndPoint)t.LocalEndpoint).Port;
            t.Stop();
            return p;
        }

        async Task AcceptLoop()
        {
            var l = listener;
            while (l != null && l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await l.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(ctx));
            }
        }

        // ---- requests ------------------------------------------------------------------------

        /// <summary>One request: route match, parameters (query and body), files and the caller.</summary>
        public sealed class Req
        {
            public string Method, Path;
            public Match Match;
            public Dictionary<string, string> Params = new Dictionary<string, string>();
            public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
            public HttpListenerRequest Http;
            public JsonObject User;

            public string this[string name] => Params.TryGetValue(name, out var v) ? v : null;

            public string Route(string name) => Uri.UnescapeDataString(Match.Groups[name].Value);

            /// <summary>An int from the path (404 when it is not one).</summary>
            public int RouteInt(string name) =>
                int.TryParse(Route(name), out int v) ? v : throw new ApiError(404, $"Not found: {Path}");

            /// <summary>A required int parameter (400 when missing or not a number).</summary>
            public int Int(string name) =>
                int.TryParse(this[name], out int v) ? v : throw new ApiError(400, $"Parameter '{name}' is missing or not a number");

            public string Required(string name) =>
                string.IsNullOrEmpty(this[name]) ? throw new ApiError(400, $"Parameter '{name}' is missing") : this[name];
        }

        /// <summary>A reply with a status other than 200, or with raw bytes.</summary>
        public sealed class Reply
        {
            public int Status = 200;
            public JsonNode Json;
            public byte[] Bytes;
            public string ContentType;
        }

        public sealed class ApiError : Exception
        {
            public int Status;
            public ApiError(int status, string message) : base(message) { Status = status; }
        }

        void Handle(HttpListenerContext ctx)
        {
            var req = new Req { Method = ctx.Request.HttpMethod.ToUpperInvariant(), Path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath), Http = ctx.Request };
            object result;
            try
            {
                lock (SyncRoot) Requests.Add(req.Method + " " + req.Path);
                ReadParameters(ctx.Request, req);
                lock (SyncRoot) result = Dispatch(req);
            }
            catch (ApiError e) { result = Error(e.Status, e.Message); }
            catch (Exception e) { result = Error(500, e.Message, e.GetType().Name); }

            var reply = result as Reply ?? new Reply { Json = ToNode(result) };
            Log?.Invoke($"{req.Method} {ctx.Request.Url.PathAndQuery} -> {reply.Status}");
            try
            {
                var body = reply.Bytes ?? Encoding.UTF8.GetBytes(reply.Json?.ToJsonString(JsonOut) ?? "null");
                ctx.Response.StatusCode = reply.Status;
                ctx.Response.ContentType = reply.ContentType ?? "application/json; charset=utf-8";
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
            catch (Exception e) { Log?.Invoke("reply failed: " + e.Message); }
        }

        static readonly JsonSerializerOptions JsonOut = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        static JsonNode ToNode(object o) => o switch
        {
            null => null,
            JsonNode n => n,
            bool b => JsonValue.Create(b),
            int i => JsonValue.Create(i),
            string s => JsonValue.Create(s),
            _ => JsonSerializer.SerializeToNode(o),
        };

        static void ReadParameters(HttpListenerRequest http, Req req)
        {
            var query = HttpUtility.ParseQueryString(http.Url.Query);
            foreach (string k in query.AllKeys) if (k != null) req.Params[k] = query[k];

            if (!http.HasEntityBody) return;
            byte[] body;
            using (var ms = new MemoryStream()) { http.InputStream.CopyTo(ms); body = ms.ToArray(); }
            var type = http.ContentType ?? "";
            if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                var boundary = Regex.Match(type, "boundary=\"?([^\";]+)\"?").Groups[1].Value;
                ParseMultipart(body, boundary, req);
            }
            else
            {
                var form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
                foreach (string k in form.AllKeys) if (k != null) req.Params[k] = form[k];
            }
        }

        /// <summary>multipart/form-data: a part with a filename or a non-text Content-Type is a file.</summary>
        static void ParseMultipart(byte[] body, string boundary, Req req)
        {
            if (boundary == "") throw new ApiError(400, "multipart body without boundary");
            var raw = Encoding.Latin1.GetString(body); // one char per byte, so file bytes survive
            foreach (var part in raw.Split("--" + boundary).Skip(1))
            {
                if (part.StartsWith("--")) break;
                int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (split < 0) continue;
                string head = part.Substring(0, split), content = part.Substring(split + 4);
                if (content.EndsWith("\r\n")) content = content.Substring(0, content.Length - 2);
                var name = Regex.Match(head, "\\bname=(?:\"(?<n>[^\"]*)\"|(?<n>[^;\\s]+))").Groups["n"].Value;
                var ctype = Regex.Match(head, @"Content-Type:\s*(\S+)", RegexOptions.IgnoreCase).Groups[1].Value;
                var bytes = Encoding.Latin1.GetBytes(content);
                if (head.Contains("filename=") || (ctype != "" && !ctype.StartsWith("text/"))) req.Files[name] = bytes;
                else req.Params[name] = Encoding.UTF8.GetString(bytes);
            }
        }

        // ---- replies -------------------------------------------------------------------------

        static Reply Error(int status, string message, string exception = null)
        {
            exception ??= status switch
            {
                400 => "BadRequestHttpException",
                401 => "AuthenticationException",
                403 => "AccessDeniedHttpException",
                404 => "NotFoundHttpException",
                405 => "MethodNotAllowedHttpException",
                _ => "HttpException",
            };
            var json = new JsonObject { ["error"] = new JsonObject { ["code"] = status, ["message"] = message, ["exception"] = exception } };
            return new Reply { Status = status, Json = json };
        }

        static byte[] tinyPng;

        /// <summary>A valid 1x1 PNG, built once.</summary>
        public static byte[] TinyPng()
        {
            if (tinyPng != null) return tinyPng;
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            WriteChunk(png, "IHDR", new byte[] { 0, 0, 0, 1, 0, 0, 0, 1, 8, 2, 0, 0, 0 }); // 1x1, 8-bit RGB
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true)) z.Write(new byte[] { 0, 0x2E, 0x8B, 0x57 });
            WriteChunk(png, "IDAT", pixels.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return tinyPng = png.ToArray();
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (var b in typed)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            void BigEndian(uint v) => s.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
            BigEndian((uint)data.Length);
            s.Write(typed);
            BigEndian(~crc);
        }

        static string ImageType(byte[] b) =>
            b.Length > 3 && b[0] == 0x89 && b[1] == 'P' ? "image/png" :
            b.Length > 2 && b[0] == 0xFF && b[1] == 0xD8 ? "image/jpeg" : "application/octet-stream";

        // ---- JSON helpers --------------------------------------------------------------------

        JsonArray Coll(string name)
        {
            if (Data[name] is JsonArray a) return a;
            var created = new JsonArray();
            Data[name] = created;
            return created;
        }

        JsonObject Find(string coll, int id, string key = "id") =>
            Coll(coll).OfType<JsonObject>().FirstOrDefault(o => Int(o[key]) == id);

        readonly Dictionary<string, int> lastIds = new Dictionary<string, int>();

        /// <summary>A new id above every id the collection has held, so deleted ids are not reused.</summary>
        int NextId(string coll) => lastIds[coll] = MaxId(coll) + 1;

        int MaxId(string coll) => Math.Max(lastIds.GetValueOrDefault(coll),
            Coll(coll).OfType<JsonObject>().Select(o => Int(o["id"])).DefaultIfEmpty(0).Max());

        /// <summary>Removes an item; its id stays used.</summary>
        void RemoveItem(string coll, JsonObject item)
        {
            lastIds[coll] = MaxId(coll);
            Coll(coll).Remove(item);
        }

        static int Int(JsonNode n) =>
            n is JsonValue v && (v.TryGetValue(out int i) || int.TryParse(v.ToString(), out i)) ? i : 0;

        static string Str(JsonNode n) => n is JsonValue v ? v.ToString() : null;

        static bool Bool(JsonNode n) => n is JsonValue v && (v.TryGetValue(out bool b) ? b : v.ToString() is "true" or "1");

        static DateTime Date(JsonNode n) =>
            DateTime.TryParseExact(Str(n), new[] { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd" },
                CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : DateTime.MinValue;

        static string Format(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        /// <summary>A form value typed like the value it replaces (or bool/int when it looks like one).</summary>
        static JsonNode Typed(string s, JsonNode old)
        {
            var kind = (old as JsonValue)?.GetValueKind();
            bool anyKind = old == null;
            if ((anyKind || kind is JsonValueKind.True or JsonValueKind.False) && bool.TryParse(s, out bool b)) return JsonValue.Create(b);
            if ((anyKind && Regex.IsMatch(s, @"^-?\d{1,9}$")) || (kind == JsonValueKind.Number && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out _)))
                return JsonNode.Parse(s);
            return JsonValue.Create(s);
        }

        /// <summary>A copy of o with only the named keys (absent keys are left out).</summary>
        static JsonObject Pick(JsonObject o, params string[] keys)
        {
            var r = new JsonObject();
            foreach (var k in keys) if (o.ContainsKey(k)) r[k] = o[k]?.DeepClone();
            return r;
        }

        /// <summary>A copy of o without the named keys.</summary>
        static JsonObject Without(JsonObject o, params string[] keys)
        {
            var r = o.DeepClone().AsObject();
            foreach (var k in keys) r.Remove(k);
            return r;
        }
    }
}
