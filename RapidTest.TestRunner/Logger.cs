/*
 * Configures log4net from RunnerLog.config, which is looked up in the folder of the running
 * assembly rather than the working directory.
 */
using System.IO;
using System.Reflection;
using log4net.Config;

namespace RapidTest.TestRunner
{
    public class Logger
    {
        public static void Initialize()
        {
            var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var file = Path.Combine(dir, "RunnerLog.config");

            XmlConfigurator.Configure(new FileInfo(file));
        }
    }
}
