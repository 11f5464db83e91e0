/*
 * An Android activity that only passes creation on to the base Activity and adds no behaviour of
 * its own.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace MelleDor
{
    [Activity(Label = "PincodeBaseActivity")]
	public class PincodeBaseActivity : Activity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}
	}
}
