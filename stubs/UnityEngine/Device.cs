// Stand-in for UnityEngine.Screen, Input, SystemInfo and the platform helpers (iOS Device, Android Java bridge): fixed values; Input has a test hook.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Fixed screen, device and platform values stand in for the engine's. Only Input changes at
    /// run time: PressKey schedules a key for the next frame, and GetKeyDown checks it against
    /// Time.frameCount.
    /// </summary>
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 320f;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool fullScreen { get; set; } = true;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        /// <summary>
        /// The safe area here is always the whole screen, with none of the inset a device with a
        /// notch reports in Unity.
        /// </summary>
        public static Rect safeArea { get { return new Rect(0, 0, width, height); } }
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        public static Resolution[] resolutions { get { return new[] { currentResolution }; } }
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    // No device input here; a test may press a key for the next frame with PressKey.
    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static int downFrame = -1;

        public static void PressKey(KeyCode key)
        {
            // Keys pressed for the same coming frame add up, and a press aimed at another frame
            // drops them. At frameCount 5, PressKey(A) then PressKey(B) leave both down on frame 6
            // only.
            if (downFrame != Time.frameCount + 1) down.Clear();
            downFrame = Time.frameCount + 1;
            down.Add(key);
        }

        // A reset engine starts its frames again: a key pressed before is not pressed again.
        internal static void Reset() { down.Clear(); downFrame = -1; }

        public static bool GetKeyDown(KeyCode key) { return downFrame == Time.frameCount && down.Contains(key); }
        /// <summary>
        /// Unlike Unity, where GetKey stays true while a key is held and GetKeyUp fires on release,
        /// a key here is down for one frame and never reports a release.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) { return false; }
        public static bool GetKey(KeyCode key) { return GetKeyDown(key); }
        /// <summary>
        /// A key named by a string is never down here, even one pressed with PressKey.
        /// </summary>
        public static bool GetKeyDown(string name) { return false; }
        public static bool GetButtonDown(string buttonName) { return false; }
        public static bool GetButton(string buttonName) { return false; }
        public static float GetAxis(string axisName) { return 0f; }
        public static bool GetMouseButton(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return false; }
        public static Vector3 mousePosition { get; set; }
        public static bool anyKey { get { return downFrame == Time.frameCount && down.Count > 0; } }
        public static bool anyKeyDown { get { return anyKey; } }
        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }
        public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool touchSupported { get { return false; } }
        public static string inputString { get { return ""; } }
    }

    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }
    public enum OperatingSystemFamily { Other = 0, MacOSX = 1, Windows = 2, Linux = 3 }

    public static class SystemInfo
    {
        public const string unsupportedIdentifier = "n/a";
        // A device id kept in the home folder, so a restart is the same device.
        public static string deviceUniqueIdentifier
        {
            get
            {
                string file = Path.Combine(Application.HomeFolder, "device-id");
                if (!File.Exists(file))
                {
                    Directory.CreateDirectory(Application.HomeFolder);
                    File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                }
                return File.ReadAllText(file).Trim();
            }
        }
        public static string deviceModel { get { return "StandIn Device"; } }
        public static string deviceName { get { return "standin"; } }
        public static DeviceType deviceType { get { return DeviceType.Handheld; } }
        public static string operatingSystem { get { return "StandIn OS 1.0"; } }
        public static OperatingSystemFamily operatingSystemFamily { get { return OperatingSystemFamily.Linux; } }
        public static int systemMemorySize { get { return 4096; } }
        public static int graphicsMemorySize { get { return 1024; } }
        public static string graphicsDeviceName { get { return "None"; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static string processorType { get { return "StandIn CPU"; } }
        public static bool supportsVibration { get { return false; } }
    }

    public static class Handheld
    {
        public static void Vibrate() { }
    }

    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }
        /// <summary>
        /// Every Java call throws here, where Unity on Android calls into the Java class; the
        /// constructor ignores its class name and arguments.
        /// </summary>
        public T Call<T>(string methodName, params object[] args) { throw new Exception("Android Java classes are not available here"); }
        public void Call(string methodName, params object[] args) { throw new Exception("Android Java classes are not available here"); }
        public T CallStatic<T>(string methodName, params object[] args) { throw new Exception("Android Java classes are not available here"); }
        public void CallStatic(string methodName, params object[] args) { throw new Exception("Android Java classes are not available here"); }
        public T Get<T>(string fieldName) { throw new Exception("Android Java classes are not available here"); }
        public T GetStatic<T>(string fieldName) { throw new Exception("Android Java classes are not available here"); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace UnityEngine.iOS
{
    public enum DeviceGeneration { Unknown = 0 }

    public static class Device
    {
        public static void SetNoBackupFlag(string path) { }
        public static void ResetNoBackupFlag(string path) { }
        public static DeviceGeneration generation { get { return DeviceGeneration.Unknown; } }
        public static string systemVersion { get { return "1.0"; } }
        public static string vendorIdentifier { get { return SystemInfo.deviceUniqueIdentifier; } }
        public static string advertisingIdentifier { get { return ""; } }
        public static bool advertisingTrackingEnabled { get { return false; } }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }

    public static class Assert
    {
        public static bool raiseExceptions = true;
        static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.LogAssertion(message + (userMessage == null ? "" : "\n" + userMessage));
        }
        public static void IsTrue(bool condition, string message = null) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition, string message = null) { if (condition) Fail("Value was True", message); }
        public static void IsNull(object value, string message = null) { if (!(value == null || value is Object o && !o)) Fail("Value was not Null", message); }
        public static void IsNotNull(object value, string message = null) { if (value == null || value is Object o && !o) Fail("Value was Null", message); }
        public static void AreEqual<T>(T expected, T actual, string message = null) { if (!Equals(expected, actual)) Fail("Values are not equal. Expected: " + expected + " == " + actual, message); }
        public static void AreNotEqual<T>(T expected, T actual, string message = null) { if (Equals(expected, actual)) Fail("Values are equal: " + expected, message); }
    }
}
