/*
 * Supplies camera video to Twilio Video and chooses between the Camera2 and the legacy Camera1
 * capturer at construction. It first maps each camera id to the side it faces and back again, then
 * creates a capturer for the requested side only if such a camera exists. The capture calls are
 * forwarded to that single active capturer, and the maps are used later to switch sides. With no
 * camera on the requested side, no capturer exists and the forwarded calls do nothing.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Hardware.Camera2;
using Android.Hardware.Camera2.Params;
using Android.OS;
using Java.Interop;
using TwilioVideo;

namespace MelleDor.Helpers {
    public class CameraCapturerCompat : Java.Lang.Object, TwilioVideo.IVideoCapturer {
        public enum Source {
            FrontCamera,
            BackCamera
        }

        /// <summary>
        /// These match the platform's mono and near-infrared values for the sensor color filter
        /// arrangement.
        /// </summary>
        private const int ColorFilterArrangementMono = 5;
        private const int ColorFilterArrangementNir = 6;

        private CameraCapturer camera1Capturer;
        private Camera2Capturer camera2Capturer;
        /// <summary>
        /// Whichever capturer was created; null when the chosen camera path found no camera on the
        /// requested side.
        /// </summary>
        private Tvi.Webrtc.IVideoCapturer activeCapturer;
        private CameraManager cameraManager;

        /// <summary>
        /// Each side maps to one camera id, and each id maps back to its side. Separate pairs are
        /// kept because the two paths list different ids.
        /// </summary>
        Dictionary<Source, string> camera1IdMap = new Dictionary<Source, string>();
        Dictionary<string, Source> camera1SourceMap = new Dictionary<string, Source>();
        Dictionary<Source, string> camera2IdMap = new Dictionary<Source, string>();
        Dictionary<string, Source> camera2SourceMap = new Dictionary<string, Source>();

        public CameraCapturerCompat(Context context, Source cameraSource) {
            // Camera2 is used only when the capturer reports support and the device runs Lollipop
            // or later; otherwise the legacy path is taken.
            if (Camera2Capturer.IsSupported(context) && IsLollipopApiSupported()) {
                cameraManager = (CameraManager)context.GetSystemService(Context.CameraService);
                SetCamera2Maps(context);
                if (camera2IdMap.ContainsKey(cameraSource)) {
                    camera2Capturer = new Camera2Capturer(context, camera2IdMap[cameraSource]);
                    activeCapturer = camera2Capturer;
                    camera1Capturer = null;
                }
            } else {
                SetCamera1Maps();
                // As on the Camera2 path, no capturer is created when the device has no camera
                // facing the requested side.
                if (camera1IdMap.ContainsKey(cameraSource)) {
                    camera1Capturer = new CameraCapturer(context, camera1IdMap[cameraSource]);
                    activeCapturer = camera1Capturer;
                }
                camera2Capturer = null;
            }
        }

        public bool IsScreencast
        {
            // Reports false when there is no capturer.
            get => activeCapturer?.IsScreencast ?? false;
        }

        public Tvi.Webrtc.IVideoCapturer ActiveCapturer {
            get => activeCapturer;
        }

        /// <summary>
        /// Toggles to the opposite facing camera; both front and back entries must exist in the
        /// active map, or the lookup throws. Without a capturer (no camera on the requested side)
        /// there is nothing to switch.
        /// </summary>
        public void SwitchCamera() {
            if (activeCapturer == null) {
                return;
            }
            Source cameraSource = GetCameraSource();
            Dictionary<Source, string> idMap = usingCamera1() ? camera1IdMap : camera2IdMap;
            // If the front camera is active, the id looked up is the back camera's, and the
            // reverse.
            string newCameraId = cameraSource == Source.FrontCamera ? idMap[Source.BackCamera] : idMap[Source.FrontCamera];

            if (usingCamera1()) {
                camera1Capturer.SwitchCamera(newCameraId);
                return;
            }
            camera2Capturer.SwitchCamera(newCameraId);
        }

        /// <summary>
        /// The legacy path is chosen by camera1Capturer being non-null; when Camera2 found no
        /// camera both capturers are null, which SwitchCamera checks first.
        /// </summary>
        private bool usingCamera1() {
            return camera1Capturer != null;
        }

        /// <summary>
        /// Finds the side from the active capturer's current camera id using the reverse map of the
        /// path in use.
        /// </summary>
        public Source GetCameraSource() {
            if (usingCamera1()) {
                return camera1SourceMap[camera1Capturer.CameraId];
            }
            return camera2SourceMap[camera2Capturer.CameraId];
        }

        /// <summary>
        /// Only cameras that pass IsCameraIdSupported are mapped. If several face the same side,
        /// the last one listed becomes that side's id, though every one stays in the reverse map.
        /// </summary>
        private void SetCamera2Maps(Context context) {
            Tvi.Webrtc.Camera2Enumerator camera2Enumerator = new Tvi.Webrtc.Camera2Enumerator(context);
            foreach (string cameraId in camera2Enumerator.GetDeviceNames()) {
                if (IsCameraIdSupported(cameraId)) {
                    if (camera2Enumerator.IsFrontFacing(cameraId)) {
                        camera2IdMap[Source.FrontCamera] = cameraId;
                        camera2SourceMap[cameraId] = Source.FrontCamera;
                    }
                    if (camera2Enumerator.IsBackFacing(cameraId)) {
                        camera2IdMap[Source.BackCamera] = cameraId;
                        camera2SourceMap[cameraId] = Source.BackCamera;
                    }
                }
            }
        }

        /// <summary>
        /// The legacy path does no support check; every camera listed is mapped by facing, and
        /// later ones overwrite earlier ones per side.
        /// </summary>
        private void SetCamera1Maps() {
            Tvi.Webrtc.Camera1Enumerator camera1Enumerator = new Tvi.Webrtc.Camera1Enumerator();
            foreach (string cameraId in camera1Enumerator.GetDeviceNames()) {
                if (camera1Enumerator.IsFrontFacing(cameraId)) {
                    camera1IdMap[Source.FrontCamera] = cameraId;
                    camera1SourceMap[cameraId] = Source.FrontCamera;
                }
                if (camera1Enumerator.IsBackFacing(cameraId)) {
                    camera1IdMap[Source.BackCamera] = cameraId;
                    camera1SourceMap[cameraId] = Source.BackCamera;
                }
            }
        }

        private bool IsLollipopApiSupported() {
            return Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop;
        }

        public void ChangeCaptureFormat(int width, int height, int framerate) {
        }

        /// <summary>
        /// The Java peer is disposed first, then the active capturer, if there is one.
        /// </summary>
        public new void Dispose() {
            base.Dispose();
            activeCapturer?.Dispose();
        }

        public void Disposed() {
        }

        public void DisposeUnlessReferenced() {
        }

        public void Finalized() {
        }

        /// <summary>
        /// Must run before StartCapture; with no capturer, both calls do nothing.
        /// </summary>
        public void Initialize(Tvi.Webrtc.SurfaceTextureHelper surfaceTextureHelper, Context context, Tvi.Webrtc.ICapturerObserver capturerObserver) {
            activeCapturer?.Initialize(surfaceTextureHelper, context, capturerObserver);
        }

        public void SetJniIdentityHashCode(int value) {
        }

        public void SetJniManagedPeerState(JniManagedPeerStates value) {
        }

        public void SetPeerReference(JniObjectReference reference) {
        }

        public void StartCapture(int width, int height, int framerate) {
            activeCapturer?.StartCapture(width, height, framerate);
        }

        public void StopCapture() {
            activeCapturer?.StopCapture();
        }

        /// <summary>
        /// A camera is kept only if its characteristics can be read and it supports the private
        /// output format. Before Android M that format is not checked, so every camera is rejected
        /// there. From Android Q, mono and near-infrared sensors are also rejected.
        /// </summary>
        private bool IsCameraIdSupported(string cameraId) {
            bool isMonoChromeSensor = false;
            bool isPrivateImageFormatSupported = false;
            CameraCharacteristics characteristics;
            try {
                characteristics = cameraManager.GetCameraCharacteristics(cameraId);
            } catch (Exception) {
                return false;
            }

            // The format check needs Android M; on older versions isPrivateImageFormatSupported
            // stays false.
            StreamConfigurationMap configurationMap = characteristics.Get(CameraCharacteristics.ScalerStreamConfigurationMap).JavaCast<StreamConfigurationMap>();
            if (configurationMap != null && Build.VERSION.SdkInt >= BuildVersionCodes.M) {
                isPrivateImageFormatSupported = configurationMap.IsOutputSupportedFor(ImageFormatType.Private);
            }

            Java.Lang.Integer colorFilterArrangement = characteristics.Get(CameraCharacteristics.SensorInfoColorFilterArrangement).JavaCast<Java.Lang.Integer>();
            // The color filter arrangement is read only from Android Q; a missing value leaves the
            // sensor treated as color.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Q && colorFilterArrangement != null) {
                isMonoChromeSensor = colorFilterArrangement.IntValue() == ColorFilterArrangementMono || colorFilterArrangement.IntValue() == ColorFilterArrangementNir;
            }

            // Private format support alone is not enough; a mono or near-infrared sensor still
            // returns false.
            if (isPrivateImageFormatSupported) {
                return !isMonoChromeSensor;
            }
            return false;
        }
    }
}
