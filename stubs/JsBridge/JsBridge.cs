// Stand-in of the JsBridge library (namespace cdeutsch): events from the app to a WebView's web app, and from the web app to the app's JavaScript interface.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Android.StandIn;
using Android.Webkit;

namespace cdeutsch
{
	public static class JsBridge
	{
		/// <summary>Every event the app fired into a web view, in order, with its data as JSON.</summary>
		public static List<(WebView WebView, string Name, string Json)> Fired { get; } = new List<(WebView, string, string)>();

		/// <summary>Fires an event into the web app: the page's JsBridge.fireEvent runs with the name and the data as JSON.</summary>
		public static void FireEvent(WebView webView, string eventName, object data)
		{
			var json = JsonSerializer.Serialize(data);
			lock (Fired) Fired.Add((webView, eventName, json));
			webView?.LoadUrl("javascript:JsBridge.fireEvent(" + JsonSerializer.Serialize(eventName) + ", " + json + ");");
		}

		/// <summary>
		/// The web app fires an event: each JavaScript interface added to the web view that answers "fireEvent" (by [Export]
		/// name) is called with the name and the data as JSON, on a worker thread as Android's JavaBridge thread calls it.
		/// </summary>
		public static Task RaiseEvent(WebView webView, string eventName, object data)
		{
			var json = data as string ?? JsonSerializer.Serialize(data);
			var calls = (webView?.JavascriptInterfaces.Values.Cast<object>() ?? Enumerable.Empty<object>())
				.SelectMany(target => target.GetType().GetMethods()
					.Where(m => m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name == "fireEvent" && m.GetParameters().Length == 2)
					.Select(m => (target, m)))
				.ToList();
			var task = Task.Run(() =>
			{
				foreach (var (target, method) in calls)
				{
					try
					{
						method.Invoke(target, new object[] { eventName, json });
					}
					catch (TargetInvocationException e)
					{
						lock (Phone.Crashes) Phone.Crashes.Add(e.InnerException);
						Phone.Notice("crash: " + e.InnerException.GetType().Name + ": " + e.InnerException.Message);
					}
				}
			});
			Phone.TrackBackground(task);
			return task;
		}
	}

	/// <summary>An event's data from the web app: the JSON object as a dictionary whose missing keys read as null (numbers as int, long or double; objects as dictionaries; arrays as lists).</summary>
	public class FireEventData
	{
		public FireEventData(string json)
		{
			Data = new EventData(string.IsNullOrWhiteSpace(json) ? new Dictionary<string, object>() : (Dictionary<string, object>)Read(JsonDocument.Parse(json).RootElement));
		}

		public EventData Data { get; }

		static object Read(JsonElement e) => e.ValueKind switch
		{
			JsonValueKind.Object => e.EnumerateObject().ToDictionary(p => p.Name, p => Read(p.Value)),
			JsonValueKind.Array => e.EnumerateArray().Select(Read).ToList(),
			JsonValueKind.String => e.GetString(),
			JsonValueKind.Number => e.TryGetInt32(out var i) ? i : e.TryGetInt64(out var l) ? (object)l : e.GetDouble(),
			JsonValueKind.True => true,
			JsonValueKind.False => false,
			_ => null
		};

		/// <summary>The event's data: a key that isn't there reads as null.</summary>
		public class EventData : Dictionary<string, object>
		{
			public EventData(IDictionary<string, object> data) : base(data) { }

			public new object this[string key]
			{
				get => TryGetValue(key, out var value) ? value : null;
				set => base[key] = value;
			}
		}
	}
}
