using System;
using System.IO;

namespace NorreZo.Tests
{
    // Points the profile folders (Mono: XDG_CONFIG_HOME for ApplicationData, XDG_DATA_HOME for
    // LocalApplicationData) at a fresh temp folder, so no test touches a real profile.
    static class TestHome
    {
        public static string Fresh()
        {
            string root = Path.Combine(Path.GetTempPath(), "norrezo-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "config"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
            return Path.Combine(root, "config");
        }

        public static string Temp()
        {
            string dir = Path.Combine(Path.GetTempPath(), "norrezo-data-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
