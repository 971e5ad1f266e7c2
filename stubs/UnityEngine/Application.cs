// Stands in for UnityEngine.Application, RuntimePlatform, Time, Debug and the SerializeField attribute.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        /// <summary>
        /// Taken from the host OS here, so never Android or iOS; Unity reports the built player's
        /// platform.
        /// </summary>
        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer :
            OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static string version => "1.0";
        public static string productName => "ValnoDor";
        public static string identifier => "com.DefaultCompany." + productName;
        public static int targetFrameRate { get; set; } = -1;
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        /// <summary>
        /// Only logs the address; Unity opens it with the system's handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }

    public static class Time
    {
        internal static double now;
        public static float time => (float)now;
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogFormat(string format, params object[] args) => Console.WriteLine(format, args);
        public static void LogError(object message) => Console.Error.WriteLine(message);
        public static void LogErrorFormat(string format, params object[] args) => Console.Error.WriteLine(format, args);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}
