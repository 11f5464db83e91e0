// Stand-in of the Twilio Video SDK bindings (TwilioVideo): the video capturer contract and the camera capturers of both camera APIs.
using Android.Content;
using Android.Hardware.Camera2;

namespace TwilioVideo
{
	/// <summary>A source of video for a local video track.</summary>
	public interface IVideoCapturer : Tvi.Webrtc.IVideoCapturer { }

	/// <summary>Captures from a camera through the legacy camera API; cameraId is a Camera1Enumerator name.</summary>
	public class CameraCapturer : Tvi.Webrtc.CameraVideoCapturer, IVideoCapturer
	{
		public CameraCapturer(Context context, string cameraId) : base(context, cameraId) { }
	}

	/// <summary>Captures from a camera through the Camera2 API; cameraId is a CameraManager id.</summary>
	public class Camera2Capturer : Tvi.Webrtc.CameraVideoCapturer, IVideoCapturer
	{
		public Camera2Capturer(Context context, string cameraId) : base(context, cameraId) { }

		/// <summary>Camera2 is used when the phone offers the camera service.</summary>
		public static bool IsSupported(Context context) => context.GetSystemService(Context.CameraService) is CameraManager;
	}
}
