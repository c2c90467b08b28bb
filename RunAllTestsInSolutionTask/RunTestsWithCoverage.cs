using System;
using System.ComponentModel;
using System.IO;
using Microsoft.Build.Framework;
using System.Diagnostics;
using System.Threading;

namespace RunAllTestsInSolutionTask
{
    /// <summary>
    /// Task that executes a process with Visual Studio Coverage!
    /// </summary>
    public class RunTestsWithCoverage:Microsoft.Build.Utilities.Task
    {
        private static Microsoft.Build.Utilities.Logger _log;
        private string _fileName;

        /// <summary>
        /// The file to instrument
        /// </summary>
        [Required()]
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }
        
        private string _performanceToolsDir;
        /// <summary>
        /// The directory where vsinstr.exe
        /// </summary>
        [Required()]
        public string PerformanceToolsDir
        {
            get { return _performanceToolsDir; }
            set { _performanceToolsDir = value; }
        }

        private string _outputDirectory;
        /// <summary>
        /// The Output Directory where you want the final assembly to reside and the 
        /// coverage files to be created. Used by ReportGenerator to convert to HTML etc.
        /// </summary>
        [Required()]
        public string OutputDirectory
        {
            get { return _outputDirectory; }
            set { _outputDirectory = value; }
        }

        private string _parmaters;
        /// <summary>
        /// The parameters to send to the instrumented project file 
        /// in Full a Test Run
        /// </summary>

        public string Parmaters
        {
            get { return _parmaters; }
            set { _parmaters = value; }
        }


        /// <summary>
        /// Starts processInfo and returns the running process
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private Process RunProcessAsynch(ProcessStartInfo info)
        {
            Process process = new Process();
            process.StartInfo = info;
            // Redirecting output requires UseShellExecute to be false. Note that this changes the
            // caller's ProcessStartInfo.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.Start();
            // The handler is attached before BeginOutputReadLine, which is what starts raising the
            // events, so no line is missed.
            process.OutputDataReceived += new DataReceivedEventHandler(PrintToConsole);
            process.BeginOutputReadLine();
            return process;
        }

        private int RunProcessSynch(ProcessStartInfo info)
        {
            Process process = RunProcessAsynch(info);
            // The parameterless WaitForExit also waits for the asynchronous output reads to end,
            // so every line is logged before the exit code is read.
            process.WaitForExit();
            return process.ExitCode;
        }

        private void InstrumentTarget()
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = Path.Combine(PerformanceToolsDir, "vsinstr.exe");
                //quoted for paths with spaces; a trailing backslash would escape the closing quote
                startInfo.Arguments = String.Format("/coverage \"{0}\" /OUTPUTPATH:\"{1}\"",FileName,OutputDirectory.TrimEnd('\\'));
                Log.LogMessage("Instrumenting Target:{0} {1}", startInfo.FileName, startInfo.Arguments);
                int result = this.RunProcessSynch(startInfo);
                // A non-zero exit throws out of Execute before the monitor is started.
                if (result != 0)
                    throw new ApplicationException("Failed to Instrument File");
            }
            catch (Win32Exception)
            {
                this.Log.LogError("Couldnt locate vsinstr.exe. Check PerformanceToolsDir Setting");
                throw;
            }

        }

        private void StartPerfMonitor()
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = Path.Combine(PerformanceToolsDir, "vsperfmon.exe");
                //vsperfmon in 2008 needs the output file to be specified so we need to modify 
                //so it doesn't create and write to MYASSEMBLY.dll.coverage
                string output = Path.Combine(OutputDirectory, Path.GetFileName(FileName)) + ".coverage";
                startInfo.Arguments = String.Format("-coverage -output:\"{0}\"", output);
                Log.LogMessage("Starting vsperfmon: {0} {1}", startInfo.FileName, startInfo.Arguments);
                // This is not waited on; the monitor keeps running until StopPerfMonitor sends
                // vsperfcmd -shutdown.
                this.RunProcessAsynch(startInfo);
                // A fixed two-second pause gives the monitor time to start before the program
                // runs. Nothing checks that it is ready.
                Thread.Sleep(2000);
            }
            catch (Win32Exception)
            {
                this.Log.LogError("Couldnt locate vsperfmon.exe. Check PerformanceToolsDir Setting");
                throw;
            }

        }

        private int ExecuteProgram()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            //we open the program in the output dir. The performance monitor needs the data collector so we can't open in temp dir.
            startInfo.FileName = Path.Combine(OutputDirectory, Path.GetFileName(FileName));
            startInfo.Arguments = Parmaters;
            Log.LogMessage("Executing Process: {0} {1}", startInfo.FileName, startInfo.Arguments);
            return RunProcessSynch(startInfo);
        }

        private void StopPerfMonitor()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = Path.Combine(PerformanceToolsDir, "vsperfcmd.exe");
            startInfo.Arguments = "-shutdown";
            Log.LogMessage("Stopping vsperfmon: {0} {1}", startInfo.FileName, startInfo.Arguments);
            this.RunProcessSynch(startInfo);
        }

        public override bool Execute()
        {

            //make sure the file is there.
            if (!File.Exists(FileName))
            {
                Log.LogError("Can't locate Target Program: {0}", FileName);
                return false;
            }

            //Don't try and write back to Output directory.
            if (OutputDirectory == String.Empty)
            {
                Log.LogError("Output Path was not sepcified. Must specify directory to which write results to");
                return false;
            }

            //start all process
            InstrumentTarget();
            StartPerfMonitor();
            int processExitCode;
            try
            {
                processExitCode = ExecuteProgram();
            }
            finally
            {
                StopPerfMonitor();
            }

            //thats all folks
            return processExitCode == 0;

        }

        private void PrintToConsole(object sendingProcess, DataReceivedEventArgs outLine)
        {
            // A null Data marks the end of the stream; empty lines are dropped as well.
            if (String.IsNullOrEmpty(outLine.Data)) return;
            // BuildEngine is null when the task runs outside MSBuild. Log needs an engine, so in
            // that case output goes to the console.
            if (BuildEngine != null)
            {
                this.Log.LogMessage(outLine.Data);
            }
            else
            {
                Console.WriteLine(outLine.Data);
            }
        }
    }
}
