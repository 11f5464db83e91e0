/*
 * Appends " App" unless the title, ignoring trailing spaces, already ends with App: "Foo" becomes
 * "Foo App".
 */
using System;

namespace MelleDor.Helpers
{
	public static class StringHelpers
	{
		public static string GetAppNameEndingWithApp(this string title)
		{
			if (title.TrimEnd().EndsWith("App"))
			{
				return title;
			}
			else
			{
				return string.Format("{0} {1}", title, "App");
			}
		}
	}
}
