// Stand-in of Google Play services Maps (Android.Gms.Maps): the map fragment and a map that records the markers placed and where its camera looks.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Gms.Maps.Model;
using Android.StandIn;

namespace Android.Gms.Maps
{
	public interface IOnMapReadyCallback : Android.Runtime.IJavaObject
	{
		void OnMapReady(GoogleMap googleMap);
	}

	/// <summary>A fragment holding a map. Like the real one it needs Google Play services (Host.PlayServices); without them the map never gets ready.</summary>
	public class MapFragment : Android.App.Fragment
	{
		GoogleMap map;

		public static MapFragment NewInstance() => new MapFragment();

		/// <summary>The callback gets the map on the UI queue.</summary>
		public void GetMapAsync(IOnMapReadyCallback callback)
		{
			if (!Host.PlayServices) return;
			Phone.Post(() => callback.OnMapReady(map ??= new GoogleMap()));
		}

		/// <summary>For the terminal: the camera, then the markers by position (title | snippet | position).</summary>
		protected override IEnumerable<string> Describe()
		{
			if (map == null)
			{
				yield return "(no map)";
				yield break;
			}
			yield return FormattableString.Invariant($"camera {map.CameraPosition.Target} zoom {map.CameraPosition.Zoom}");
			for (int i = 0; i < map.Markers.Count; i++)
			{
				var m = map.Markers[i];
				yield return "[" + i + "] " + string.Join(" | ", new[] { m.Title, m.Snippet?.Replace("\n", ", "), m.Position?.ToString() }.Where(t => !string.IsNullOrEmpty(t)));
			}
		}
	}

	/// <summary>A map: the markers on it and its camera position. Every map made is kept in <see cref="Maps"/>.</summary>
	public class GoogleMap : Java.Lang.Object
	{
		readonly List<Marker> markers = new List<Marker>();

		/// <summary>Every map made, in order.</summary>
		public static List<GoogleMap> Maps { get; } = new List<GoogleMap>();

		internal GoogleMap()
		{
			lock (Maps) Maps.Add(this);
		}

		public IReadOnlyList<Marker> Markers => markers;
		public CameraPosition CameraPosition { get; private set; } = new CameraPosition.Builder().Target(new LatLng(0, 0)).Zoom(2).Build();
		public UiSettings UiSettings { get; } = new UiSettings();

		public event EventHandler<MarkerClickEventArgs> MarkerClick;

		public Marker AddMarker(MarkerOptions options)
		{
			var marker = new Marker(options, "m" + markers.Count);
			markers.Add(marker);
			return marker;
		}

		public void AnimateCamera(CameraUpdate update) => CameraPosition = update.Position;

		/// <summary>The user taps a marker.</summary>
		public bool ClickMarker(Marker marker)
		{
			var args = new MarkerClickEventArgs(false, marker);
			MarkerClick?.Invoke(this, args);
			return args.Handled;
		}

		public class MarkerClickEventArgs : EventArgs
		{
			public MarkerClickEventArgs(bool handled, Marker marker)
			{
				Handled = handled;
				Marker = marker;
			}

			public bool Handled { get; set; }
			public Marker Marker { get; }
		}
	}

	public class UiSettings : Java.Lang.Object
	{
		public bool ZoomControlsEnabled { get; set; }
	}

	public class CameraUpdate : Java.Lang.Object
	{
		internal CameraUpdate(CameraPosition position) { Position = position; }
		internal CameraPosition Position { get; }
	}

	public static class CameraUpdateFactory
	{
		public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition) => new CameraUpdate(cameraPosition);
	}
}

namespace Android.Gms.Maps.Model
{
	public class LatLng : Java.Lang.Object
	{
		public LatLng(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public double Latitude { get; }
		public double Longitude { get; }

		public override string ToString() => FormattableString.Invariant($"lat/lng: ({Latitude},{Longitude})");
	}

	/// <summary>A marker icon, by drawable resource.</summary>
	public class BitmapDescriptor : Java.Lang.Object
	{
		internal BitmapDescriptor(int resourceId) { ResourceId = resourceId; }
		public int ResourceId { get; }
	}

	public static class BitmapDescriptorFactory
	{
		public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor(resourceId);
	}

	public class MarkerOptions : Java.Lang.Object
	{
		public LatLng Position { get; private set; }
		public string Title { get; private set; }
		public string Snippet { get; private set; }
		public BitmapDescriptor Icon { get; private set; }

		public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
		public MarkerOptions SetTitle(string title) { Title = title; return this; }
		public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
		public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
	}

	public class Marker : Java.Lang.Object
	{
		internal Marker(MarkerOptions options, string id)
		{
			Id = id;
			Position = options.Position;
			Title = options.Title;
			Snippet = options.Snippet;
			Icon = options.Icon;
		}

		public string Id { get; }
		public LatLng Position { get; }
		public string Title { get; }
		public string Snippet { get; }
		public BitmapDescriptor Icon { get; }
	}

	/// <summary>Where the map's camera looks: target and zoom.</summary>
	public class CameraPosition : Java.Lang.Object
	{
		CameraPosition(LatLng target, float zoom)
		{
			Target = target;
			Zoom = zoom;
		}

		public LatLng Target { get; }
		public float Zoom { get; }

		public class Builder : Java.Lang.Object
		{
			LatLng target;
			float zoom;

			public Builder Target(LatLng location) { target = location; return this; }
			public Builder Zoom(float zoom) { this.zoom = zoom; return this; }
			public CameraPosition Build() => new CameraPosition(target, zoom);
		}
	}
}
