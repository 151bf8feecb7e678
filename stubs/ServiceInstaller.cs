// Stand-in for xEngine.Framework.ServiceInstaller, which drives the Windows Service Control Manager.
// Here a service is a file <WindowsHostFolder>/services/<name>.service holding three lines:
// DisplayName=…, Path=…, State=Running|Stopped (WindowsHostFolder: App.config appSetting, default "WindowsHost").
using System;
using System.Configuration;
using System.IO;
using System.Linq;

namespace xEngine.Framework
{
    public static class ServiceInstaller
    {
        private static string ServicesFolder =>
            Path.Combine(Path.GetFullPath(ConfigurationManager.AppSettings["WindowsHostFolder"] ?? "WindowsHost"), "services");

        /// <summary>The file of an installed service (service names are case-insensitive, as on Windows), or null.</summary>
        private static string FileOf(string name) =>
            Directory.Exists(ServicesFolder)
                ? Directory.GetFiles(ServicesFolder, "*.service").FirstOrDefault(f =>
                    string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
                : null;

        public static bool ServiceIsInstalled(string serviceName) => FileOf(serviceName) != null;

        public static void StartService(string serviceName) => SetState(serviceName, "Running");

        public static void StopService(string serviceName) => SetState(serviceName, "Stopped");

        /// <summary>Registers a service. <paramref name="arguments"/> (null or empty for none) follow the exe on its
        /// command line; <paramref name="start"/> starts it at once, otherwise it is installed Stopped.</summary>
        public static void Install(string serviceName, string displayName, string exePath, string arguments, bool start)
        {
            if (ServiceIsInstalled(serviceName))
                throw new ApplicationException($"Failed to install service {serviceName}: the service already exists.");
            Directory.CreateDirectory(ServicesFolder);
            string path = string.IsNullOrEmpty(arguments) ? exePath : exePath + " " + arguments;
            File.WriteAllLines(Path.Combine(ServicesFolder, serviceName + ".service"),
                new[] { "DisplayName=" + displayName, "Path=" + path, "State=" + (start ? "Running" : "Stopped") });
        }

        private static void SetState(string serviceName, string state)
        {
            string file = FileOf(serviceName) ?? throw new ApplicationException($"Could not open service {serviceName}.");
            var lines = File.ReadAllLines(file).Where(l => !l.StartsWith("State=")).Append("State=" + state);
            File.WriteAllLines(file, lines);
        }
    }
}
