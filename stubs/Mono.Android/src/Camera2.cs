// Stand-in of the Android host: the Android.Hardware.Camera2 members the app calls (the phone's cameras and their characteristics).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Hardware.Camera2
{
	public enum LensFacing { Front = 0, Back = 1, External = 2 }

	/// <summary>The phone's cameras: "0" at the back and "1" at the front (when the host has one), both colour sensors with the usual outputs.</summary>
	public class CameraManager : Java.Lang.Object
	{
		static readonly (string id, LensFacing facing)[] cameras = { ("0", LensFacing.Back), ("1", LensFacing.Front) };

		internal CameraManager() { }

		public string[] GetCameraIdList() => cameras.Where(c => c.facing != LensFacing.Front || Android.StandIn.Host.FrontCamera).Select(c => c.id).ToArray();

		public CameraCharacteristics GetCameraCharacteristics(string cameraId)
		{
			foreach (var (id, facing) in cameras)
			{
				if (id == cameraId) return new CameraCharacteristics(facing);
			}
			throw new Java.Lang.RuntimeException("java.lang.IllegalArgumentException: no camera with id " + cameraId);
		}
	}

	/// <summary>What one camera reports about itself, by key.</summary>
	public sealed class CameraCharacteristics : Java.Lang.Object
	{
		/// <summary>SENSOR_INFO_COLOR_FILTER_ARRANGEMENT of an RGGB (colour) sensor.</summary>
		const int ColorFilterArrangementRggb = 0;

		public static readonly Key LensFacing = new Key("android.lens.facing");
		public static readonly Key ScalerStreamConfigurationMap = new Key("android.scaler.streamConfigurationMap");
		public static readonly Key SensorInfoColorFilterArrangement = new Key("android.sensor.info.colorFilterArrangement");

		readonly Dictionary<Key, Java.Lang.Object> values;

		internal CameraCharacteristics(LensFacing facing)
		{
			values = new Dictionary<Key, Java.Lang.Object>
			{
				[LensFacing] = new Java.Lang.Integer((int)facing),
				[ScalerStreamConfigurationMap] = new Params.StreamConfigurationMap(Graphics.ImageFormatType.Private, Graphics.ImageFormatType.Yuv420888, Graphics.ImageFormatType.Jpeg),
				[SensorInfoColorFilterArrangement] = new Java.Lang.Integer(ColorFilterArrangementRggb)
			};
		}

		/// <summary>The value of a key, or null when the camera does not report it.</summary>
		public Java.Lang.Object Get(Key key) => values.TryGetValue(key, out var value) ? value : null;

		public sealed class Key : Java.Lang.Object
		{
			internal Key(string name) { Name = name; }
			public string Name { get; }
			public override string ToString() => Name;
		}
	}
}

namespace Android.Hardware.Camera2.Params
{
	/// <summary>The output formats a camera can stream.</summary>
	public sealed class StreamConfigurationMap : Java.Lang.Object
	{
		readonly Graphics.ImageFormatType[] formats;

		internal StreamConfigurationMap(params Graphics.ImageFormatType[] formats) { this.formats = formats; }

		public bool IsOutputSupportedFor(Graphics.ImageFormatType format) => Array.IndexOf(formats, format) >= 0;
	}
}

namespace Android.Graphics
{
	public enum ImageFormatType { Unknown = 0, Private = 34, Yuv420888 = 35, Jpeg = 256 }
}
