/*
 * Reads the add-in's settings from the .config file beside its own assembly and builds paths from
 * them. The file is opened once, when Utils is first used. Each setting value has its environment
 * variables expanded, so a value like %APPDATA%\RapidTest resolves per user.
 */
using System;
using System.Configuration;
using System.IO;

namespace RapidTest.Addin
{
    internal class Utils
    {
        private static System.Configuration.Configuration _Config;

        static Utils()
        {
            _Config = OpenConfiguration();
        }

        private static System.Configuration.Configuration OpenConfiguration()
        {
            var exeLoc = System.Reflection.Assembly.GetExecutingAssembly().Location;
            return ConfigurationManager.OpenExeConfiguration(exeLoc);
        }
        public static string GetWorkingPath()
        {
            AppSettingsSection appSettings = _Config.AppSettings;
            // A missing key makes the indexer return null, so reading Value throws instead of
            // returning a default.
            KeyValueConfigurationElement workingDirSetting = appSettings.Settings["WorkingDir"];
            var result = workingDirSetting.Value;
            return Environment.ExpandEnvironmentVariables(result);
        }

        public static string GetInstallDir()
        {
            return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }

        public static string GetNUnitConsoleRunnerFileName()
        {
            AppSettingsSection appSettings = _Config.AppSettings;
            KeyValueConfigurationElement nunitPathSetting = appSettings.Settings["NunitPath"];
            var nunitPathValue = nunitPathSetting.Value;
            var nunitPath = Environment.ExpandEnvironmentVariables(nunitPathValue);
            return Path.Combine(nunitPath, "nunit-console.exe");
        }

        public static string GetIconsDir()
        {
            AppSettingsSection appSettings = _Config.AppSettings;
            KeyValueConfigurationElement iconsSetting = appSettings.Settings["IconsDir"];
            var iconsValue = iconsSetting.Value;
            var iconsDir = Environment.ExpandEnvironmentVariables(iconsValue);
            // A relative IconsDir such as Icons becomes a folder under the install directory;
            // Path.Combine returns an absolute one unchanged.
            return Path.Combine(Utils.GetInstallDir(), iconsDir);
        }
    }
}
