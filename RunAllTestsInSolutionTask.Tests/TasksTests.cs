/*
 * Runs each target of the example RunAllTests.proj through dotnet msbuild in a child process, each
 * test writing into its own new reports folder, then checks the exit code and the files written
 * there. Each test sets up the folder name, RunExample passes it as the Reports property, and
 * cleanup deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace RunAllTestsInSolutionTask.Tests
{
    /// <summary>Each task, as dotnet msbuild runs it from the example project.</summary>
    [TestClass]
    public class TasksTests
    {
        /// <summary>
        /// The example folder comes from the ExampleFolder assembly metadata and already ends in a
        /// separator, as RunExample joins it directly to RunAllTests.proj.
        /// </summary>
        private static readonly string EXAMPLE_FOLDER = typeof(TasksTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .Single(attribute => attribute.Key == "ExampleFolder").Value;

        private string _reports;

        [TestInitialize]
        public void CreateReportsFolder()
        {
            // A new GUID keeps runs apart; the trailing forward slash, unlike a backslash, cannot
            // escape the closing quote RunExample puts after it on the command line.
            _reports = Path.Combine(Path.GetTempPath(), "RapidTest.Reports", Guid.NewGuid().ToString("N")) + "/";
        }

        [TestCleanup]
        public void DeleteReportsFolder()
        {
            // Tests that fail before msbuild writes anything leave no folder, hence the check.
            if (Directory.Exists(_reports))
                Directory.Delete(_reports, true);
        }

        [TestMethod]
        public void RunAllTestsInSolution_IntegrationTestsExcluded_RunsTheUnitTests()
        {
            // Exit code 0 means msbuild and every test it ran succeeded.
            Assert.AreEqual(0, RunExample("RunAllTests"));

            string results = File.ReadAllText(Path.Combine(_reports, "AllTests.trx"));
            StringAssert.Contains(results, "Put_OneBook_CountIsOne");
            // The integration test's name must not appear anywhere in the results file.
            Assert.IsFalse(results.Contains("Put_CatalogueServer_BookIsListed"));
        }

        [TestMethod]
        public void RunAllTestsInSolution_FailingTestNotExcluded_Fails()
        {
            // Setting ExcludeProject to empty lets the failing test run, so msbuild must end with
            // a non-zero exit code while still writing the results.
            Assert.AreNotEqual(0, RunExample("RunAllTests", "-p:ExcludeProject="));

            StringAssert.Contains(File.ReadAllText(Path.Combine(_reports, "AllTests.trx")), "Put_CatalogueServer_BookIsListed");
        }

        [TestMethod]
        public void NCoverAllTestInSolution_SampleSolution_RunsTheTestsThroughNCover()
        {
            Assert.AreEqual(0, RunExample("NCoverAllTests"));

            StringAssert.Contains(File.ReadAllText(Path.Combine(_reports, "NCoverTests.trx")), "Put_OneBook_CountIsOne");
        }

        [TestMethod]
        public void ExportCodeMetrics_SampleSolution_ReportsEachAssemblyWithItsTypes()
        {
            Assert.AreEqual(0, RunExample("ExportMetrics"));

            var report = XDocument.Load(Path.Combine(_reports, "Metrics.xml"));
            // The report must list three Target elements.
            Assert.AreEqual(3, report.Descendants("Target").Count());
            // Single throws unless exactly one type is named Shelf.
            var shelf = report.Descendants("Type").Single(type => type.Attribute("Name").Value == "Shelf");
            CollectionAssert.IsSubsetOf(new[] { "Put", "get_Count" }, shelf.Descendants("Member").Select(member => member.Attribute("Name").Value).ToList());
        }

        [TestMethod]
        public void RunTestsWithCoverage_MSTest_InstrumentsMonitorsAndRunsIt()
        {
            // The slash is trimmed before the suffix, so the space lands inside the folder name
            // and tests quoting of paths with spaces; cleanup then deletes this folder.
            _reports = _reports.TrimEnd('/') + " with space/";

            Assert.AreEqual(0, RunExample("RunTestsWithCoverage"));

            Assert.IsTrue(File.Exists(Path.Combine(_reports, "coverage/MSTest.exe")));
            // SingleOrDefault throws if more than one Stopped element appears, and IsNotNull fails
            // if there is none, so exactly one is required.
            Assert.IsNotNull(XDocument.Load(Path.Combine(_reports, "coverage/MSTest.exe.coverage")).Descendants("Stopped").SingleOrDefault());
        }

        [TestMethod]
        public void ConvertCoverage_MonitoredRun_WritesItsDataSet()
        {
            Assert.AreEqual(0, RunExample("ConvertCoverage"));

            var session = XDocument.Load(Path.Combine(_reports, "Coverage.xml")).Root.Element("Session");
            // Path.Combine joins onto the trailing slash of _reports, so this must match the path
            // the task wrote character for character.
            Assert.AreEqual(Path.Combine(_reports, "coverage/MSTest.exe.coverage"), session.Element("Output").Value);
        }

        private int RunExample(string target, string moreArguments = "")
        {
            // The reports path is quoted and extra arguments are appended last, after -nologo.
            var startInfo = new ProcessStartInfo("dotnet", string.Format("msbuild \"{0}RunAllTests.proj\" -t:{1} -p:Reports=\"{2}\" -nologo {3}", EXAMPLE_FOLDER, target, _reports, moreArguments))
                                {
                                    UseShellExecute = false,
                                    RedirectStandardOutput = true
                                };
            // Output is read to the end before WaitForExit, so a full output pipe cannot leave
            // msbuild blocked while the test waits.
            using (var msbuild = Process.Start(startInfo))
            {
                // msbuild's output goes to the test log, so a failing target can be diagnosed.
                Console.WriteLine(msbuild.StandardOutput.ReadToEnd());
                msbuild.WaitForExit();
                return msbuild.ExitCode;
            }
        }
    }
}
