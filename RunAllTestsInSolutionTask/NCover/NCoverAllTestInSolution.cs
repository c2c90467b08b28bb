using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Build.Framework;
using System.Diagnostics;

namespace NCoverTasks
{
    /// <summary>
    /// Runs the same test dlls as the base task, but starts MSTest under NCover.Console.
    /// </summary>
    public class NCoverAllTestInSolution : RunAllTestsInSolutionTask.RunAllTestsInSolution
    {
         /// <summary>
        /// The Path To NCOver.Console.exe
        /// </summary>
        private string _NCoverConsole;
        [Required()]
        public string NCoverConsole
        {
            get { return _NCoverConsole; }
            set { _NCoverConsole = value; }
        }

        /// <summary>
        /// The Working Directory to set the cwd to when running ncover.console.exe
        /// </summary>
        private string _WorkingDirectory;
        public string WorkingDirectory
        {
            get { return _WorkingDirectory; }
            set { _WorkingDirectory = value; }
        }


        public override bool Execute()
        {
            return base.Execute();
        }

        protected override ProcessStartInfo CreateProcessStartInfo(IList<string> testdlls)
        {
 	         Console.WriteLine("NCOVER-------------");

 	        //setup the command lines arguemnst for ncover.console
            ProcessStartInfo startInfo = new ProcessStartInfo();
            // Only when WorkingDirectory is set are dlls beneath it made relative to it.
            if (!String.IsNullOrEmpty(WorkingDirectory))
            {
                startInfo.WorkingDirectory = WorkingDirectory;
                testdlls = AddWorkingDirectoryToDLLS(testdlls);
            }
            startInfo.FileName = this.NCoverConsole;
            // NCover's first argument is the program it starts, MSTest. The remaining arguments
            // are passed on to MSTest.
            startInfo.Arguments = "\"" + MSTest + "\" "; //use mstest as the program we want ncover to run

            //configure running mstest with options
            foreach (string dll in testdlls)
            {
                // Each dll is quoted in its own /TestContainer. The trailing space separates it
                // from the next argument.
                startInfo.Arguments += "/TestContainer:\"" + dll + "\" ";
            }

            //other mstest arguments
            startInfo.Arguments += Parmaters;
            return startInfo;
        }

        /// <summary>
        /// Sets the Paths of the Unit test DLLS to be cwd relative.
        /// </summary>
        /// <param name="testdlls"></param>
        /// <returns></returns>
        private IList<string> AddWorkingDirectoryToDLLS(IList<string> testdlls)
        {
            List<string> workingDirList = new List<string>();
            foreach (string testDll in testdlls)
            {
                // A plain prefix test. With WorkingDirectory "C:\build\",
                // "C:\build\Tests\bin\Tests.dll" becomes "Tests\bin\Tests.dll". Without the
                // trailing separator the result keeps a leading "\". Dlls outside the folder stay
                // as they are.
                if (testDll.StartsWith(this.WorkingDirectory))
                {
                    workingDirList.Add(testDll.Remove(0, this.WorkingDirectory.Length));
                }
                else
                {
                    workingDirList.Add(testDll);
                }
            }
            return workingDirList;
        }
        
    }
}
