/*
 * Runs a chosen set of tests by launching MSTest.exe as a child process with CLR profiler
 * environment variables set, waits for it to finish, and returns the raw text of the .trx result
 * file it wrote. RunTests builds the command line, deletes any old result file, runs the process,
 * reads the file and then deletes it again. The MSTest path is derived from the VS100COMNTOOLS
 * environment variable, and the result file sits in the folder returned by Utils.GetWorkingPath.
 */
namespace RapidTest.Addin.TestRunners
{
    using log4net;
    using RapidTest.Addin;
    using RapidTest.Addin.Descriptors;
    using RapidTest.Addin.ResultParsers;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;

    internal class MSTestRunner : IRunnerProxy, IDisposable
    {
        private const string PROFILER_GUID = "{D5EFBEAC-DE2F-49BA-AE6A-DF6E7411E4BF}";
        /// <summary>
        /// Example: a VS100COMNTOOLS value of C:\VS\Common7\Tools\ resolves to
        /// C:\VS\Common7\IDE\MSTest.exe once GetFullPath collapses the "..".
        /// </summary>
        private readonly string MSTEST_RUNNER = Path.GetFullPath(Path.Combine(Environment.ExpandEnvironmentVariables("%VS100COMNTOOLS%"), "..", "IDE", "MSTest.exe"));
        private static ILog _log = LogManager.GetLogger(typeof(MSTestRunner));

        public int TestTimeout
        {
            // Used in milliseconds by WaitForExit; 1,200,000 ms is 20 minutes.
            get { return 1200000; }
        }

        public static string ResultFile
        {
            get { return Path.Combine(Utils.GetWorkingPath(), "RapidResult.trx"); }
        }




        public string RunTests(IList<TestCaseDescriptor> testsNames)
        {


            _log.Debug(string.Format("Running {0} Tests", testsNames.Count));
            foreach (var item in testsNames)
            {
                _log.Debug(item.ToString());
            }

            ProcessStartInfo startInfo;
            string results;


            try
            {

                startInfo = CreateStartInfo(testsNames);
                // An old result file is removed first, so ReadResults cannot pick up an earlier
                // run's output.
                DeleteResults();
                RunMSTestTestRunnerProcess(startInfo);

                results = ReadResults();

                // The file is deleted again after reading, so the returned string is the only copy
                // left.
                DeleteResults();

                return results;
            }

            catch (Exception)
            {
                _log.Error("Failed To execute Tests - reopenning Connection and trying again");
                // The exception is logged and then passed on to the caller unchanged.
                throw;
            }
            finally
            {
                _log.Debug("Test Run Finished");
            }
        }

        private ProcessStartInfo CreateStartInfo(IList<TestCaseDescriptor> testNames)
        {
            ProcessStartInfo startInfo = ActivateRapidTestProfiler();
            startInfo.FileName = MSTEST_RUNNER;
            // Arguments start out empty from ActivateRapidTestProfiler, so this is the first
            // switch; the quotes keep a path containing spaces intact.
            startInfo.Arguments += "/resultsfile:\"" + ResultFile + "\"";
            startInfo.Arguments += " /nologo /noisolation";

            //Output file selector
            var dlls = GetAllDlls(testNames);
            // One /testcontainer switch is added per distinct assembly; for example, two tests in
            // A.dll and one in B.dll give two containers and three /test switches.
            foreach (var item in dlls)
            {
                startInfo.Arguments += " /testcontainer:\"" + item + "\"";
            }

            //Runnign TestsFilter
            foreach (var test in testNames)
            {
                // Each test is selected by ClassName.MethodName, for example
                // /test:Ns.MyTests.Adds.
                startInfo.Arguments += string.Format(" /test:{0}.{1}", test.ClassName, test.MethodName);
            }


            return startInfo;

        }

        private IList<string> GetAllDlls(IList<TestCaseDescriptor> testNames)
        {
            List<string> dlls = new List<string>();
            foreach (var test in testNames)
            {
                // Removes duplicates while keeping the order in which assemblies are first seen.
                if (!dlls.Contains(test.DllFileName))
                    dlls.Add(test.DllFileName);
            }
            return dlls;
        }

        private static ProcessStartInfo ActivateRapidTestProfiler()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.CreateNoWindow = true;
            // Each profiler variable is overwritten if it was inherited from the current process
            // environment, and added otherwise.
            if (startInfo.EnvironmentVariables.ContainsKey("COR_ENABLE_PROFILING"))
                startInfo.EnvironmentVariables["COR_ENABLE_PROFILING"] = "1";
            else
                startInfo.EnvironmentVariables.Add("COR_ENABLE_PROFILING", "1");

            if (startInfo.EnvironmentVariables.ContainsKey("COR_PROFILER"))
                startInfo.EnvironmentVariables["COR_PROFILER"] = PROFILER_GUID;
            else
                startInfo.EnvironmentVariables.Add("COR_PROFILER", PROFILER_GUID);

            if (startInfo.EnvironmentVariables.ContainsKey("COMPLUS_ProfAPI_ProfilerCompatibilitySetting"))
                startInfo.EnvironmentVariables["COMPLUS_ProfAPI_ProfilerCompatibilitySetting"] = "EnableV2Profiler";
            else
                startInfo.EnvironmentVariables.Add("COMPLUS_ProfAPI_ProfilerCompatibilitySetting", "EnableV2Profiler");
            // Add throws ArgumentException if this variable already exists in the inherited
            // environment.
            startInfo.EnvironmentVariables.Add("RapidTest_PROFILER_BREAK", "0");
            startInfo.EnvironmentVariables["MONO_ENV_OPTIONS"] = "--debug --profile=rapidtest";
            // Prepends the install directory to any existing LD_LIBRARY_PATH; when there is none,
            // the result ends with a trailing separator.
            startInfo.EnvironmentVariables["LD_LIBRARY_PATH"] = Utils.GetInstallDir() + Path.PathSeparator + startInfo.EnvironmentVariables["LD_LIBRARY_PATH"];

            // UseShellExecute must be false for the EnvironmentVariables set above to reach the
            // child process.
            startInfo.UseShellExecute = false;
            return startInfo;
        }

        private void RunMSTestTestRunnerProcess(ProcessStartInfo startInfo)
        {
            using (Process process = new Process())
            {
                process.StartInfo = startInfo;
                _log.Debug(string.Format("Running Process: {0}", startInfo.FileName));
                _log.Debug(string.Format("Argument: {0}", startInfo.Arguments));
                process.Start();
                // If MSTest has not exited within TestTimeout it is killed; the result file may
                // then be missing, and ReadResults throws.
                if (!process.WaitForExit(TestTimeout))
                    process.Kill();
            }
        }

        private string ReadResults()
        {
            using (var sr = new StreamReader(ResultFile))
            {
                return sr.ReadToEnd();
            }

        }

        private void DeleteResults()
        {
            // File.Delete does not throw when the file is absent, so the first call also works on
            // a clean folder.
            File.Delete(ResultFile);
        }

        public void Dispose()
        {

        }



    }
}
