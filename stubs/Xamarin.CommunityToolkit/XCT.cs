// Stand-in of Xamarin.CommunityToolkit: the toolkit's initialisation (XCT.Init), which keeps its controls from being trimmed away.
namespace Xamarin.CommunityToolkit.Helpers
{
	public static class XCT
	{
		/// <summary>Whether Init was called.</summary>
		public static bool IsInitialized { get; private set; }

		public static void Init() => IsInitialized = true;
	}
}
