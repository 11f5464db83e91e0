using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Json;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using MelleDor.Core.Model;

namespace MelleDor.Core.Utils.Web
{
    /// <summary>
    /// The app's client of the practice's web API. A request made for an account carries its API key;
    /// a reply is turned into the asked type (models with a JsonObject constructor through it, anything
    /// else through Newtonsoft) and handed to the success handler; a failure reaches the error handler
    /// with the server's JsonError and the HTTP status.
    /// </summary>
    public static class AdvanchedWebClient
    {
        public enum HttpMethod
        {
            GET,
            POST,
            PUT,
            DELETE
        }

        public class WebResponseEventArgs : EventArgs
        {
            /// <summary>The reply as the asked type, or a JsonError on failure.</summary>
            public object Object { get; set; }

            /// <summary>The raw bytes of the reply (images).</summary>
            public byte[] Data { get; set; }

            public HttpStatusCode Status { get; set; }
        }

        public delegate void WebResponseEventHandler(object sender, WebResponseEventArgs args);

        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        static int pendingRequests;

        /// <summary>The number of requests that have not answered yet.</summary>
        public static int PendingRequests => Volatile.Read(ref pendingRequests);

        /// <summary>A request that needs no account (public files).</summary>
        public static void GetJson<T>(string url, WebResponseEventHandler success, WebResponseEventHandler error)
        {
            GetJson<T>(null, url, success, error);
        }

        /// <summary>
        /// Calls the url and hands the reply as <typeparamref name="T"/> to <paramref name="success"/>. With
        /// <paramref name="synchrone"/> the handlers have run when this returns; otherwise they run on a
        /// background thread. A 202 (accepted) reply counts as success only with <paramref name="success202"/>.
        /// </summary>
        public static void GetJson<T>(Account account, string url, WebResponseEventHandler success, WebResponseEventHandler error,
            HttpMethod method = HttpMethod.GET, Dictionary<string, object> parameters = null, bool synchrone = false,
            Dictionary<string, byte[]> binaryData = null, int timeout = 30000, bool success202 = false)
        {
            Run(async () =>
            {
                var args = new WebResponseEventArgs();
                try
                {
                    using (var response = await Send(account, url, method, parameters, binaryData, timeout))
                    {
                        args.Status = response.StatusCode;
                        args.Data = await response.Content.ReadAsByteArrayAsync();
                        var text = System.Text.Encoding.UTF8.GetString(args.Data);
                        if (!response.IsSuccessStatusCode || (response.StatusCode == HttpStatusCode.Accepted && !success202))
                        {
                            args.Object = ToError(text, (int)response.StatusCode);
                            error?.Invoke(url, args);
                            return;
                        }
                        args.Object = typeof(T) == typeof(byte[]) ? args.Data : Convert(typeof(T), text);
                    }
                }
                catch (Exception e)
                {
                    args.Object = new JsonError { Code = (int)args.Status, Message = e.Message, Exception = e.GetType().Name };
                    error?.Invoke(url, args);
                    return;
                }
                success?.Invoke(url, args);
            }, synchrone);
        }

        public static void GetImage(Account account, string url, WebResponseEventHandler success, bool forceRequest = false, bool useCache = true, string cacheKey = null)
        {
            GetImage(account, url, success, null, forceRequest, useCache, cacheKey);
        }

        /// <summary>
        /// Fetches an image; its bytes are in args.Data. With <paramref name="useCache"/> the bytes are kept
        /// under the cache key (the url by default) and served from there unless <paramref name="forceRequest"/>.
        /// </summary>
        public static void GetImage(Account account, string url, WebResponseEventHandler success, WebResponseEventHandler error, bool forceRequest = false, bool useCache = true, string cacheKey = null)
        {
            var file = Path.Combine(Android.App.Application.Context.CacheDir.AbsolutePath, "images", Helpers.MD5.GetHash(cacheKey ?? url));
            if (useCache && !forceRequest && File.Exists(file))
            {
                success?.Invoke(url, new WebResponseEventArgs { Data = File.ReadAllBytes(file), Status = HttpStatusCode.OK });
                return;
            }
            GetJson<byte[]>(account, url, (sender, args) =>
            {
                if (useCache)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllBytes(file, args.Data);
                }
                success?.Invoke(sender, args);
            }, error);
        }

        static void Run(Func<Task> request, bool synchrone)
        {
            Interlocked.Increment(ref pendingRequests);
            var task = Task.Run(async () =>
            {
                try
                {
                    await request();
                }
                catch (Exception e)
                {
                    Console.WriteLine("[EXCEPTION] In a web response handler: " + e);
                }
                finally
                {
                    Interlocked.Decrement(ref pendingRequests);
                }
            });
            if (synchrone)
            {
                task.Wait();
            }
        }

        static async Task<HttpResponseMessage> Send(Account account, string url, HttpMethod method, Dictionary<string, object> parameters, Dictionary<string, byte[]> binaryData, int timeout)
        {
            var fields = (parameters ?? new Dictionary<string, object>()).Select(o => new KeyValuePair<string, string>(o.Key, ToText(o.Value))).ToList();
            if (method == HttpMethod.GET && fields.Count > 0)
            {
                url += (url.Contains("?") ? "&" : "?") + string.Join("&", fields.Select(o => Uri.EscapeDataString(o.Key) + "=" + Uri.EscapeDataString(o.Value ?? "")));
            }
            var request = new HttpRequestMessage(new System.Net.Http.HttpMethod(method.ToString()), url);
            if (account != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", account.APIKey);
            }
            if (method != HttpMethod.GET)
            {
                if (binaryData != null && binaryData.Count > 0)
                {
                    var form = new MultipartFormDataContent();
                    fields.ForEach(o => form.Add(new StringContent(o.Value ?? ""), o.Key));
                    foreach (var file in binaryData.Where(o => o.Value != null))
                    {
                        form.Add(new ByteArrayContent(file.Value), file.Key, file.Key + ".png");
                    }
                    request.Content = form;
                }
                else
                {
                    request.Content = new FormUrlEncodedContent(fields);
                }
            }
            using (var cancel = new CancellationTokenSource(timeout))
            {
                return await client.SendAsync(request, cancel.Token);
            }
        }

        static string ToText(object value)
        {
            return value is bool b ? (b ? "true" : "false") : System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        static JsonError ToError(string text, int status)
        {
            try
            {
                if (JsonValue.Parse(text) is JsonObject obj && obj.ContainsKey("error"))
                {
                    return new JsonError(obj);
                }
            }
            catch (Exception)
            {
            }
            return new JsonError { Code = status, Message = text };
        }

        /// <summary>
        /// The reply as <paramref name="type"/>: a model (or list of models) with a JsonObject constructor
        /// is built by it, anything else by Newtonsoft.
        /// </summary>
        static object Convert(Type type, string text)
        {
            if (typeof(JsonValue).IsAssignableFrom(type))
            {
                return JsonValue.Parse(text);
            }
            var item = type.IsGenericType && typeof(IList).IsAssignableFrom(type) ? type.GetGenericArguments()[0] : null;
            var ctor = (item ?? type).GetConstructor(new[] { typeof(JsonObject) });
            if (ctor == null)
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject(text, type);
            }
            var value = JsonValue.Parse(text);
            if (item == null)
            {
                return value is JsonObject obj ? ctor.Invoke(new object[] { obj }) : null;
            }
            var list = (IList)Activator.CreateInstance(type);
            foreach (JsonValue o in value)
            {
                list.Add(ctor.Invoke(new object[] { o }));
            }
            return list;
        }
    }
}
