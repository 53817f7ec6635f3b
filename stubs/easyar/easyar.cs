// Plain stand-in for the EasyAR Sense plug-in (namespace easyar), written for this project from the
// calls its scripts make. This file: the value types, the camera device, the session and its
// assembly, and EasyARController/Display. Targets and trackers are in Targets.cs, the camera image
// renderer and the video recorder in Recording.cs. Nothing here tracks or films: there is one camera
// (index 0, at the back), it gives frames only through CameraImageRenderer.FrameFile, and a target
// is seen when the player says so (TargetController.See / Lose).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace easyar
{
    /// <summary>A value that may be missing: OnSome says whether Value can be read.</summary>
    public struct Optional<T>
    {
        readonly bool some;
        readonly T value;

        Optional(T value) { some = true; this.value = value; }

        public static Optional<T> Empty { get { return default(Optional<T>); } }
        public static Optional<T> CreateSome(T value) { return new Optional<T>(value); }
        public bool OnSome { get { return some; } }
        public T Value
        {
            get
            {
                if (!some) throw new InvalidOperationException("easyar.Optional has no value");
                return value;
            }
        }
    }

    public struct Vec2F
    {
        public float[] data;
        public Vec2F(float x, float y) { data = new[] { x, y }; }
        public override string ToString() { return data == null ? "(0, 0)" : "(" + data[0] + ", " + data[1] + ")"; }
    }

    public struct Vec2I
    {
        public int[] data;
        public Vec2I(int x, int y) { data = new[] { x, y }; }
    }

    public enum PathType { Absolute, StreamingAssets, None }

    public enum CameraDeviceFocusMode { Normal, Continousauto, Continousnear, Infinity, Macro, Medium }
    public enum CameraDevicePreference { PreferObjectSensing, PreferSurfaceTracking, PreferMotionTracking }
    public enum CameraDeviceType { Unknown, Back, Front }

    /// <summary>The intrinsics of the frames a camera gives: here only their size and the camera's side.</summary>
    public class CameraParameters
    {
        readonly Vec2I sizeValue;
        readonly CameraDeviceType typeValue;

        public CameraParameters(Vec2I size, CameraDeviceType cameraDeviceType) { sizeValue = size; typeValue = cameraDeviceType; }
        public Vec2I size() { return sizeValue; }
    }

    /// <summary>An opened camera. The device has a single camera: index 0, at the back.</summary>
    public class CameraDevice
    {
        readonly int indexValue;
        readonly CameraDeviceType typeValue;

        internal CameraDevice(int index, CameraDeviceType type) { indexValue = index; typeValue = type; }

        public static int cameraCount() { return 1; }
        public int index() { return indexValue; }
        public CameraDeviceType type() { return typeValue; }
    }

    /// <summary>What feeds frames to a session (a camera here).</summary>
    public abstract class FrameSource : MonoBehaviour
    {
    }

    /// <summary>The camera as a frame source. Open and Close only keep the opened device.</summary>
    public class VideoCameraDevice : FrameSource
    {
        public enum CameraDeviceOpenMethod { DeviceType, DeviceIndex }

        public CameraDeviceFocusMode FocusMode { get; set; } = CameraDeviceFocusMode.Continousauto;
        public Vector2 CameraSize { get; set; } = new Vector2(1280, 960);
        public CameraDevicePreference CameraPreference { get; set; } = CameraDevicePreference.PreferObjectSensing;
        public CameraDeviceOpenMethod CameraOpenMethod { get; set; } = CameraDeviceOpenMethod.DeviceType;
        public int CameraIndex { get; set; }
        /// <summary>The side to open by DeviceType; the only camera is at the back.</summary>
        public CameraDeviceType CameraType { get; set; } = CameraDeviceType.Back;

        /// <summary>The opened camera; null while closed.</summary>
        public CameraDevice Device { get; private set; }
        public bool Opened { get { return Device != null; } }

        public void Open()
        {
            int index = CameraOpenMethod == CameraDeviceOpenMethod.DeviceIndex ? CameraIndex : 0;
            if (index < 0 || index >= CameraDevice.cameraCount())
            {
                Debug.LogError("easyar: no camera with index " + index + " (this device has " + CameraDevice.cameraCount() + ")");
                Device = null;
                return;
            }
            Device = new CameraDevice(index, CameraDeviceType.Back);
        }

        public void Close() { Device = null; }

        void OnDestroy() { Close(); }
    }

    public class RenderCameraController : MonoBehaviour
    {
    }

    public class WorldRootController : MonoBehaviour
    {
    }

    /// <summary>What a session is built from when it is assembled by hand.</summary>
    public class ARAssembly
    {
        public enum AssembleMode { Auto, Manual }

        public FrameSource FrameSource { get; set; }
        public List<FrameFilter> FrameFilters { get; set; } = new List<FrameFilter>();
        public Transform CameraRoot { get; set; }
        public Camera Camera { get; set; }
        public List<RenderCameraController> RenderCameras { get; set; } = new List<RenderCameraController>();
    }

    /// <summary>An EasyAR session: holds its settings; frames and tracking come from the stand-in's hooks.</summary>
    public class ARSession : MonoBehaviour
    {
        public enum ARCenterMode { FirstTarget, Camera, SpecificTarget, WorldRoot }
        public enum ARHorizontalFlipMode { None, World, Target }

        public ARAssembly.AssembleMode AssembleMode { get; set; } = ARAssembly.AssembleMode.Auto;
        public ARAssembly Assembly { get; set; } = new ARAssembly();
        public ARCenterMode CenterMode { get; set; } = ARCenterMode.FirstTarget;
        public WorldRootController WorldRootController { get; set; }
        public ARHorizontalFlipMode HorizontalFlipNormal { get; set; } = ARHorizontalFlipMode.None;
        public ARHorizontalFlipMode HorizontalFlipFront { get; set; } = ARHorizontalFlipMode.World;

        /// <summary>
        /// The parameters of the current frame: there is one while the assembly's frame source is an
        /// opened camera, of the size the camera was asked for.
        /// </summary>
        public Optional<CameraParameters> FrameCameraParameters
        {
            get
            {
                var camera = Assembly != null ? Assembly.FrameSource as VideoCameraDevice : null;
                if (camera == null || camera.Device == null) return Optional<CameraParameters>.Empty;
                var size = new Vec2I(Mathf.RoundToInt(camera.CameraSize.x), Mathf.RoundToInt(camera.CameraSize.y));
                return Optional<CameraParameters>.CreateSome(new CameraParameters(size, camera.Device.type()));
            }
        }
    }

    /// <summary>Maps between screen and camera image coordinates.</summary>
    public class Display
    {
        /// <summary>
        /// From a screen point to 0..1 image coordinates (x to the right, y down from the image's
        /// top). The point may be given in 0..1 viewport coordinates, as the scripts do, or in
        /// pixels (any coordinate above 1); the image fills the render camera's viewport rect.
        /// </summary>
        public Vector2 ImageCoordinatesFromScreenCoordinates(Vector2 screenCoordinates, CameraParameters cameraParameters, Camera renderCamera)
        {
            var p = screenCoordinates;
            if (p.x > 1 || p.y > 1) p = new Vector2(p.x / Screen.width, p.y / Screen.height);
            var rect = renderCamera != null ? renderCamera.rect : new Rect(0, 0, 1, 1);
            float u = rect.width > 0 ? (p.x - rect.x) / rect.width : p.x;
            float v = rect.height > 0 ? (p.y - rect.y) / rect.height : p.y;
            return new Vector2(Mathf.Clamp01(u), Mathf.Clamp01(1 - v));
        }
    }

    /// <summary>The plug-in's global object: reached through Instance, made on first use if the scene has none.</summary>
    public class EasyARController : MonoBehaviour
    {
        static EasyARController instance;

        public static EasyARController Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<EasyARController>(true);
                    if (instance == null) instance = new GameObject("EasyAR").AddComponent<EasyARController>();
                }
                return instance;
            }
        }

        public Display Display { get; } = new Display();

        void Awake() { if (instance == null) instance = this; }
    }
}

/// <summary>Conversions to EasyAR's types (in the global namespace, so every script reaches them).</summary>
public static class EasyARVectorExtensions
{
    public static easyar.Vec2F ToEasyARVector(this UnityEngine.Vector2 v) { return new easyar.Vec2F(v.x, v.y); }
}
