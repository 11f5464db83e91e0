// Stand-in of the Android host: the AndroidX, Material, Google Play services and Xamarin.Essentials members the app calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.StandIn;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		public static Android.Graphics.Drawables.Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id);
		public static int GetColor(Context context, int id) => ResourceTable.Color(id);
		public static Permission CheckSelfPermission(Context context, string permission) => Phone.IsGranted(permission) ? Permission.Granted : Permission.Denied;
	}

	/// <summary>Shares an app file; the stand-in's content URIs are file URIs.</summary>
	public class FileProvider : Java.Lang.Object
	{
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) => Android.Net.Uri.FromFile(file);
	}
}

namespace AndroidX.Core.Content.Resources
{
	public static class ResourcesCompat
	{
		public static Android.Graphics.Drawables.Drawable GetDrawable(Android.Content.Res.Resources res, int id, Android.Content.Res.Resources.Theme theme) => res.GetDrawable(id);
	}
}

namespace AndroidX.Core.App
{
	/// <summary>Permission requests are answered by the host's grant policy, on the UI queue.</summary>
	public static class ActivityCompat
	{
		public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => Phone.WasDenied(permission);

		public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
		{
			var results = permissions.Select(p => Phone.RequestPermission(p) ? Permission.Granted : Permission.Denied).ToArray();
			Phone.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
		}
	}
}

namespace AndroidX.Core.Graphics.Drawable
{
	public class RoundedBitmapDrawable : Android.Graphics.Drawables.Drawable
	{
		internal RoundedBitmapDrawable(Bitmap bitmap)
		{
			Bitmap = bitmap;
			IntrinsicWidth = bitmap?.Width ?? 1;
			IntrinsicHeight = bitmap?.Height ?? 1;
		}

		internal Bitmap Bitmap { get; }
		public float CornerRadius { get; set; }
	}

	public static class RoundedBitmapDrawableFactory
	{
		public static RoundedBitmapDrawable Create(Android.Content.Res.Resources res, Bitmap bitmap) => new RoundedBitmapDrawable(bitmap);
	}
}

namespace AndroidX.AppCompat.Widget
{
	/// <summary>The content frame of a window (android.R.id.content).</summary>
	public class ContentFrameLayout : FrameLayout
	{
		public ContentFrameLayout(Context context) : base(context) { }
	}
}

namespace AndroidX.DrawerLayout.Widget
{
	/// <summary>The first child is the content; children with a layout_gravity (or any later child) are drawers, shown only while open.</summary>
	public class DrawerLayout : ViewGroup
	{
		public DrawerLayout(Context context) : base(context) { }
		public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public bool IsOpen { get; private set; }

		public event EventHandler<DrawerClosedEventArgs> DrawerClosed;

		public void Open() => IsOpen = true;

		/// <summary>Slides the drawer shut; the Closed event comes once the (instant) animation ends, on the UI queue.</summary>
		public void Close()
		{
			if (!IsOpen) return;
			IsOpen = false;
			Phone.Post(() => DrawerClosed?.Invoke(this, new DrawerClosedEventArgs(Drawer)));
		}

		public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;
		public virtual bool OnTouchEvent(MotionEvent e) => false;

		View Drawer => Children.Skip(1).FirstOrDefault();

		internal override IEnumerable<View> VisibleChildren => IsOpen ? Children : Children.Take(1);

		public class DrawerClosedEventArgs : EventArgs
		{
			public DrawerClosedEventArgs(View drawerView) { }
		}
	}
}

namespace AndroidX.Fragment.App
{
	/// <summary>A piece of screen whose view is made by OnCreateView when a transaction puts it in a container.</summary>
	public class Fragment : Java.Lang.Object
	{
		public View View { get; internal set; }
		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState) => null;

		/// <summary>Called once the view is in its container (the stand-in joins Android's view-created and attach steps).</summary>
		public virtual void OnViewCreated(View view, Android.OS.Bundle savedInstanceState) { }

		/// <summary>Called when the view leaves its container: the fragment is replaced or its activity is destroyed.</summary>
		public virtual void OnDestroyView() { }
	}

	public class FragmentManager : Java.Lang.Object
	{
		readonly Activity activity;

		internal FragmentManager(Activity activity) { this.activity = activity; }

		/// <summary>The fragment shown in each container, by container id.</summary>
		public Dictionary<int, Fragment> Fragments { get; } = new Dictionary<int, Fragment>();

		public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

		/// <summary>As on Android, a container the activity's views lack is an error.</summary>
		internal void Replace(int containerViewId, Fragment fragment)
		{
			var container = activity.FindViewById(containerViewId) as ViewGroup
				?? throw new Java.Lang.IllegalArgumentException("No view found for id 0x" + containerViewId.ToString("x") + " (" + ResourceTable.IdName(containerViewId) + ") for fragment " + fragment.GetType().Name);
			if (Fragments.TryGetValue(containerViewId, out var old)) Remove(container, old);
			Fragments[containerViewId] = fragment;
			fragment.View = fragment.OnCreateView(activity.LayoutInflater, container, null);
			if (fragment.View != null) container.AddView(fragment.View);
			fragment.OnViewCreated(fragment.View, null);
		}

		static void Remove(ViewGroup container, Fragment fragment)
		{
			if (fragment.View != null) container.RemoveView(fragment.View);
			fragment.OnDestroyView();
			fragment.View = null;
		}

		/// <summary>The activity is destroyed: every fragment's view goes.</summary>
		internal void DestroyViews()
		{
			foreach (var f in Fragments.Values) f.OnDestroyView();
			Fragments.Clear();
		}
	}

	/// <summary>Committed transactions run on the UI queue, as Android runs them after the current message.</summary>
	public class FragmentTransaction : Java.Lang.Object
	{
		readonly FragmentManager manager;
		readonly List<Action> steps = new List<Action>();

		internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

		public FragmentTransaction Replace(int containerViewId, Fragment fragment)
		{
			steps.Add(() => manager.Replace(containerViewId, fragment));
			return this;
		}

		public int Commit()
		{
			Phone.Post(() => steps.ForEach(s => s()));
			return 0;
		}
	}

	public class FragmentActivity : Activity
	{
		FragmentManager supportFragmentManager;

		public FragmentManager SupportFragmentManager => supportFragmentManager ??= new FragmentManager(this);

		protected internal override void OnDestroy()
		{
			supportFragmentManager?.DestroyViews();
			base.OnDestroy();
		}
	}
}

namespace Google.Android.Material.BottomSheet
{
	public class BottomSheetDialog : Dialog
	{
		public BottomSheetDialog(Context context) : base(context) { }
	}
}

namespace Android.Gms.Common
{
	public static class ConnectionResult
	{
		public const int Success = 0, ServiceMissing = 1;
	}

	/// <summary>The stand-in phone has no Google Play services.</summary>
	public class GoogleApiAvailability : Java.Lang.Object
	{
		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

		public int IsGooglePlayServicesAvailable(Context context) => Host.PlayServices ? ConnectionResult.Success : ConnectionResult.ServiceMissing;
		public bool IsUserResolvableError(int errorCode) => errorCode != ConnectionResult.Success;
		public string GetErrorString(int errorCode) => errorCode == ConnectionResult.Success ? "SUCCESS" : "SERVICE_MISSING";
	}
}

namespace Android.Gms.Location
{
	/// <summary>The last location is the host's setting (none by default).</summary>
	public class FusedLocationProviderClient : Java.Lang.Object
	{
		public FusedLocationProviderClient(Activity activity) { }

		public Task<Android.Locations.Location> GetLastLocationAsync() =>
			Task.FromResult(Host.Location == null ? null : new Android.Locations.Location { Latitude = Host.Location.Value.latitude, Longitude = Host.Location.Value.longitude });
	}
}

namespace Xamarin.Essentials
{
	/// <summary>Xamarin.Essentials' Android hooks: nothing to set up on the stand-in.</summary>
	public static class Platform
	{
		public static Activity CurrentActivity => Phone.Top;

		public static void Init(Activity activity, Android.OS.Bundle bundle) { }

		public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
	}
}
