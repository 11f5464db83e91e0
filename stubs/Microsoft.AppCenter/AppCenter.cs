// Stand-in of Microsoft.AppCenter Analytics and Crashes: the events and handled errors the app reports, kept in memory for tests.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
	public static class Analytics
	{
		/// <summary>Every event tracked, in order, with its properties (empty when none were given).</summary>
		public static List<(string Name, IReadOnlyDictionary<string, string> Properties)> Events { get; } = new List<(string, IReadOnlyDictionary<string, string>)>();

		public static void TrackEvent(string name, IDictionary<string, string> properties = null)
		{
			if (string.IsNullOrEmpty(name)) return;
			lock (Events) Events.Add((name, new Dictionary<string, string>(properties ?? new Dictionary<string, string>())));
		}
	}
}

namespace Microsoft.AppCenter.Crashes
{
	public static class Crashes
	{
		/// <summary>Every handled error reported, in order, with its properties.</summary>
		public static List<(Exception Error, IReadOnlyDictionary<string, string> Properties)> Errors { get; } = new List<(Exception, IReadOnlyDictionary<string, string>)>();

		public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
		{
			if (exception == null) return;
			lock (Errors) Errors.Add((exception, new Dictionary<string, string>(properties ?? new Dictionary<string, string>())));
		}
	}
}
