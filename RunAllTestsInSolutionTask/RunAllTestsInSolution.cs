/*
 * MSBuild task that finds the test projects in a solution, runs MSTest over their output
 * assemblies and reports MSTest's exit status. Execute asks SolutionParser for the test dlls of
 * the configuration (Debug when unset), optionally dropping excluded projects. It then builds the
 * command line through the virtual CreateProcessStartInfo and streams the tool's standard output
 * into the build log. NCoverAllTestInSolution overrides CreateProcessStartInfo to wrap the same
 * MSTest command in the NCover console, so Execute's process handling serves both.
 */
using System;
using System.IO;
using System.Linq;

using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel;

namespace RunAllTestsInSolutionTask
{
    public class RunAllTestsInSolution : Task
    {
        /// <summary>
        /// The Path To MSTest.exe
        /// </summary>
        private string _mstest;
        [Required()]
        public string MSTest
        {
            get { return _mstest; }
            set { _mstest = value; }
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


        /// <summary>
        /// Semi Colon delimted projects to avoid. e.g /ExcludeProject:ProjectName1;ProjectName2;ProjectName3
        /// </summary>
        private string _excludeProject;
        public string ExcludeProject
        {
            get { return _excludeProject; }
            set { _excludeProject = value; }
        }

        public override bool Execute()
        {
            try
            {
                //setup input parameters
                if (String.IsNullOrEmpty(Configuration)) Configuration = "Debug";
                IList<string> testDllList = null;
                // Exclusion is by substring of the project path: ExcludeProject "Core;Web" drops
                // C:\s\Core.Tests\Core.Tests.csproj and any other path containing Core or Web.
                // Only projects carrying the test type GUID are kept, each resolved to its output
                // dll.
                if (String.IsNullOrEmpty(ExcludeProject))
                    testDllList = SolutionParser.GetAllTestDlls(SolutionFile, Configuration);
                else
                    testDllList = SolutionParser.GetAllTestDlls(SolutionFile, Configuration, ExcludeProject);

                // Virtual call: in the NCover subclass this yields the NCover console command with
                // MSTest as its target program.
                ProcessStartInfo info = this.CreateProcessStartInfo(testDllList);
                Console.WriteLine("executing Tests:");
                Console.WriteLine(info.FileName + " " + info.Arguments);

                //start mstest
                Process process = new Process();
                process.StartInfo = info;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                // Attached before BeginOutputReadLine so every redirected line reaches
                // PrintToConsole.
                process.OutputDataReceived += new DataReceivedEventHandler(PrintToConsole);
                process.Start();
                Thread.Sleep(1000);

                //link output from console to msbuild.
                process.BeginOutputReadLine();
                process.WaitForExit();

                // Any non-zero exit code fails the task without an error being logged here.
                if (0 == process.ExitCode)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Win32Exception)
            {
                Console.WriteLine("Couldn't locate MSTest.exe. Check that path to mstest is correct");
                // The path is used verbatim as FileName, so embedded quote characters keep the
                // executable from being found.
                Console.WriteLine("If using MStestLocation as variable remove \" from the location dir");
                throw;
            }

        }

        /// <summary>
        /// Blank and end-of-stream lines are dropped, and lines go to the console when there is no
        /// build engine for Log to use.
        /// </summary>
        private void PrintToConsole(object sendingProcess, DataReceivedEventArgs outLine)
        {
            if (String.IsNullOrEmpty(outLine.Data)) return;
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
            startInfo.FileName = this.MSTest;
            foreach (string dll in testdlls)
            {
                // Example: dlls C:\s\A\bin\Debug\A.dll and C:\s\B\bin\Debug\B.dll give
                // /TestContainer:"C:\s\A\bin\Debug\A.dll" /TestContainer:"C:\s\B\bin\Debug\B.dll"
                // followed by Parmaters unchanged; with no test projects only Parmaters remains.
                startInfo.Arguments += "/TestContainer:\"" + dll + "\" ";
            }
            startInfo.Arguments += Parmaters;
            return startInfo;
        }
    }
}
