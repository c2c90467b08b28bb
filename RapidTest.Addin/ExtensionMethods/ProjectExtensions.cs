/*
 * Helpers for logging and for projects. LogException writes an exception and its inner exception
 * to the log. GetAssemblyName builds the full path of a project's build output from the project
 * and active-configuration properties.
 */
namespace RapidTest.Addin.ExtensionMethods
{
    using EnvDTE;
    using log4net;
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    internal static class ProjectExtensions
    {
        private static ILog _log = LogManager.GetLogger(typeof(ProjectExtensions));

        public static void LogException(this Exception ex)
        {
            _log.Error(ex.Message);
            _log.Error(ex.StackTrace);
            // Only one level of inner exception is logged; deeper nested exceptions are not
            // written.
            if (ex.InnerException != null)
            {
                _log.Error("Inner Exception: " + ex.InnerException.Message);
                _log.Error(ex.InnerException.StackTrace);
            }
        }

        public static string GetAssemblyName(this Project project)
        {
            try
            {
                string outputFileName = project.Properties.Item("OutputFileName").Value as string;
                string outputPath = project.ConfigurationManager.ActiveConfiguration.Properties.Item("OutputPath").Value as string;
                string projectPath = project.Properties.Item("FullPath").Value as string;
                // Example: FullPath C:\Src\App\ and OutputPath bin\Debug\ give
                // C:\Src\App\bin\Debug\, and OutputFileName App.dll then gives
                // C:\Src\App\bin\Debug\App.dll.
                string outputDirectory = Path.Combine(projectPath, outputPath);
                return Path.Combine(outputDirectory, outputFileName);
            }
            catch (Exception exception)
            {
                _log.Error("Failed to Get Project Name: ");
                LogException(exception);
                // Any failure while reading the properties returns this fixed text instead of
                // throwing, so callers always receive a string.
                return "Unknown Assmebly";
            }
        }
    }
}
