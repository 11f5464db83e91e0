// Stand-in of the Twilio Video SDK's WebRTC part (Tvi.Webrtc): the capturer contract and the camera enumerators over the phone's cameras.
using System;
using System.Linq;
using Android.Content;
using Android.Hardware.Camera2;

namespace Tvi.Webrtc
{
	/// <summary>A source of video frames: a track initialises it, then starts and stops capture.</summary>
	public interface IVideoCapturer : Android.Runtime.IJavaObject
	{
		bool IsScreencast { get; }
		void Initialize(SurfaceTextureHelper surfaceTextureHelper, Context context, ICapturerObserver capturerObserver);
		void StartCapture(int width, int height, int framerate);
		void StopCapture();
		void ChangeCaptureFormat(int width, int height, int framerate);
	}

	/// <summary>Told by a capturer when capture starts and stops.</summary>
	public interface ICapturerObserver : Android.Runtime.IJavaObject
	{
		void OnCapturerStarted(bool success);
		void OnCapturerStopped();
	}

	/// <summary>The texture a capturer draws camera frames into (no frames are drawn on the stand-in).</summary>
	public class SurfaceTextureHelper : Java.Lang.Object
	{
		public SurfaceTextureHelper(string threadName) { ThreadName = threadName; }

		public string ThreadName { get; }
	}

	/// <summary>A camera capturer: captures from one camera of the phone, which it can switch.</summary>
	public abstract class CameraVideoCapturer : Java.Lang.Object, IVideoCapturer
	{
		ICapturerObserver observer;

		protected CameraVideoCapturer(Context context, string cameraId)
		{
			CameraId = cameraId ?? throw new ArgumentNullException(nameof(cameraId));
		}

		public string CameraId { get; private set; }
		public bool IsScreencast => false;
		public bool IsCapturing { get; private set; }

		/// <summary>The format capture runs at: width, height and frames per second.</summary>
		public (int width, int height, int framerate) Format { get; private set; }

		public void Initialize(SurfaceTextureHelper surfaceTextureHelper, Context context, ICapturerObserver capturerObserver) => observer = capturerObserver;

		public void StartCapture(int width, int height, int framerate)
		{
			if (observer == null) throw new Java.Lang.IllegalStateException("The capturer was not initialised");
			Format = (width, height, framerate);
			IsCapturing = true;
			observer.OnCapturerStarted(true);
		}

		public void StopCapture()
		{
			if (!IsCapturing) return;
			IsCapturing = false;
			observer?.OnCapturerStopped();
		}

		public void ChangeCaptureFormat(int width, int height, int framerate) => Format = (width, height, framerate);

		public void SwitchCamera(string cameraId) => CameraId = cameraId ?? throw new ArgumentNullException(nameof(cameraId));
	}

	/// <summary>The phone's cameras as the Camera2 API lists them.</summary>
	public class Camera2Enumerator : Java.Lang.Object
	{
		readonly CameraManager manager;

		public Camera2Enumerator(Context context)
		{
			manager = context.GetSystemService(Context.CameraService) as CameraManager;
		}

		public string[] GetDeviceNames() => manager?.GetCameraIdList() ?? new string[0];
		public bool IsFrontFacing(string deviceName) => Facing(deviceName) == LensFacing.Front;
		public bool IsBackFacing(string deviceName) => Facing(deviceName) == LensFacing.Back;

		LensFacing? Facing(string id) => manager == null ? null : (LensFacing)((Java.Lang.Integer)manager.GetCameraCharacteristics(id).Get(CameraCharacteristics.LensFacing)).IntValue();
	}

	/// <summary>The phone's cameras as the legacy camera API lists them: by index, named "Camera N, Facing front|back".</summary>
	public class Camera1Enumerator : Java.Lang.Object
	{
		readonly Camera2Enumerator cameras = new Camera2Enumerator(Android.App.Application.Context);

		public string[] GetDeviceNames() =>
			cameras.GetDeviceNames().Select((id, index) => "Camera " + index + ", Facing " + (cameras.IsFrontFacing(id) ? "front" : "back")).ToArray();

		public bool IsFrontFacing(string deviceName) => deviceName.EndsWith("Facing front", StringComparison.Ordinal);
		public bool IsBackFacing(string deviceName) => deviceName.EndsWith("Facing back", StringComparison.Ordinal);
	}
}
