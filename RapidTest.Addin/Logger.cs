/*
 * Sets up log4net from Logger.config in the add-in's install folder. Also offers StopperLogger,
 * which times a block of code and is meant for a using statement.
 */
using System.IO;

namespace RapidTest.Addin
{
    using System.Diagnostics;

    class Logger
    {
        public static void Initialize()
        {
            var installDir = Utils.GetInstallDir();
            var configFileName = Path.Combine(installDir, "Logger.config");

            log4net.Config.XmlConfigurator.Configure(new FileInfo(configFileName));
        }
    }

    public class StopperLogger : System.IDisposable
    {
        private static Stopwatch _stopwatch;

        private readonly log4net.ILog _logger;
        private readonly long _startTime;
        private readonly string _description;

        public StopperLogger(log4net.ILog logger, string description)
        {
            // One stopwatch is shared by all instances and is started by the first one; each
            // instance keeps only its start offset.
            if (_stopwatch == null) _stopwatch = Stopwatch.StartNew();

            _logger = logger;
            _description = description;
            _startTime = _stopwatch.ElapsedMilliseconds;
        }

         public void Dispose()
        {
            // For example, an instance created at 1200 ms and disposed at 1450 ms logs 250.
            long timespan = _stopwatch.ElapsedMilliseconds - _startTime;
            _logger.Debug(string.Format("{0} took {1}", _description, timespan));
        }
    }
}
