/*
 * Wraps the toolkit's XCT.Init call in one instance method, CallInit.
 */
using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer;

internal sealed class XCTInitCaller
{
    public void CallInit() => XCT.Init();
}
