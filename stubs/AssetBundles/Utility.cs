// Stand-in for the outside asset-bundle library's AssetBundles.Utility: the platform name bundles
// are built for, from the engine's Application.platform.
using UnityEngine;

namespace AssetBundles
{
    public static class Utility
    {
        public static string GetPlatformName()
        {
            string platform = Application.platform.ToString();
            switch (platform)
            {
                case "WindowsPlayer": case "WindowsEditor": return "StandaloneWindows";
                case "OSXPlayer": case "OSXEditor": return "StandaloneOSX";
                case "LinuxPlayer": case "LinuxEditor": return "StandaloneLinux64";
                case "IPhonePlayer": return "iOS";
                case "WebGLPlayer": return "WebGL";
                default: return platform;
            }
        }
    }
}
