/*
 * MSBuild task that runs a code metrics executable over the output assembly of every C# project in
 * a solution. Execute resolves the assemblies through SolutionParser.GetAllDlls, builds a command
 * line in CreateProcessStartInfo, starts the tool with standard output redirected into
 * PrintToConsole and waits for it to exit. Success is an exit code of zero.
 */
using System;
using System.Collections.Generic;
using Microsoft.Build.Utilities;
using Microsoft.Build.Framework;
using System.Diagnostics;
using System.Threading;

namespace RunAllTestsInSolutionTask.Reporting
{
    public class ExportCodeMetrics:Microsoft.Build.Utilities.Task
    {
         /// <summary>
        /// The Path To Code Metrics
        /// </summary>
        private string _codeMetrics;
        [Required()]
        public string CodeMetrics
        {
            get { return _codeMetrics; }
            set { _codeMetrics = value; }
        }

        /// <summary>
        /// The Path To the Solution File
        /// </summary>
        private string _solutionFile;
        [Required()]
        public string SolutionFile
        {
            get { return _solutionFile; }
            set { _solutionFile = value; }
        }

        private string _OutputFile;
        [Required()]
        public string OutputFile
        {
            get { return _OutputFile; }
            set { _OutputFile = value; }
        }

        private string _parmaters;
        public string Parmaters
        {
            get { return _parmaters; }
            set { _parmaters = value; }
        }

        /// <summary>
        /// The Build Configuration to search for project out put files in .e.g Debug,Release
        /// </summary>
        private string _buildConfiguration;
        public string Configuration
        {
            get { return _buildConfiguration; }
            set { _buildConfiguration = value; }
        }

        public override bool Execute()
        {
            try
            {
                //setup input parameters
                if (String.IsNullOrEmpty(Configuration)) Configuration = "Debug";
                // Includes every .csproj in the solution, not only test projects; a project that
                // fails to parse throws out of Execute uncaught.
                IList<string> SolutionFileList = SolutionParser.GetAllDlls(SolutionFile, Configuration);

                ProcessStartInfo info = this.CreateProcessStartInfo(SolutionFileList);
                Console.WriteLine("Exporting Metrics:");
                Console.WriteLine(info.FileName + " " + info.Arguments);

                Process process = new Process();
                process.StartInfo = info;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.OutputDataReceived += new DataReceivedEventHandler(PrintToConsole);
                process.Start();
                // Pauses one second after start before asynchronous reading begins; output written
                // meanwhile waits in the redirected pipe.
                Thread.Sleep(1000);

                //link output from console to msbuild.
                process.BeginOutputReadLine();
                // The parameterless wait also waits for the redirected output to reach end of
                // stream, so every line is handled before the exit code is read.
                process.WaitForExit();

                if (0 == process.ExitCode)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // Process.Start raises Win32Exception when the executable cannot be started; the
                // message is printed and the exception rethrown, so the build fails with it.
                Console.WriteLine("Couldn't locate Metrics.exe. Check that path to metrics.exe is correct");
                throw;
            }

        }
        private void PrintToConsole(object sendingProcess, DataReceivedEventArgs outLine)
        {
            // A null Data marks the end of the stream and is skipped together with blank lines.
            if (String.IsNullOrEmpty(outLine.Data)) return;
            // Log needs a build engine, so when the task runs outside MSBuild the lines go to the
            // console.
            if (BuildEngine != null)
            {
                this.Log.LogMessage(outLine.Data);
            }
            else
            {
                Console.WriteLine(outLine.Data);
            }
        }
        protected virtual ProcessStartInfo CreateProcessStartInfo(IList<string> testdlls)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = this.CodeMetrics;
            foreach (string dll in testdlls)
            {
                startInfo.Arguments += "/f:\"" + dll + "\" ";
            }
            // Example: dlls a.dll and b.dll with OutputFile m.xml give /f:"a.dll" /f:"b.dll"
            // /out:"m.xml" /gac followed by Parmaters; a null Parmaters adds nothing.
            startInfo.Arguments += "/out:\"" + this.OutputFile + "\" /gac ";
            startInfo.Arguments += Parmaters;
            return startInfo;
        }
    }
}
