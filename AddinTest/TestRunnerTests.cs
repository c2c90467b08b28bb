/*
 * Tests RapidTest.TestRunner.exe in two ways: through NUnitRunnerProxy, whose disposal ends the
 * runner process, and directly through TestExecuter in process. Results come back as NUnit 2 style
 * XML, which the tests read with LINQ to XML. The last two tests check client registration: the
 * server signals _lastClientLeft once every registered client has gone, and disposing a lone proxy
 * lets the process exit.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RapidTest.Addin.Descriptors;
using RapidTest.Addin.TestRunners;
using RapidTest.AddinTests.Jobs.Samples;
using RapidTest.TestRunner;

namespace RapidTest.AddinTests.Jobs
{
    /// <summary>RapidTest.TestRunner.exe: its clients, and the NUnit tests it runs.</summary>
    [TestClass]
    public class TestRunnerTests
    {
        private static readonly string SAMPLES_DLL = typeof(RunnerSamples).Assembly.Location;

        [TestMethod]
        public void RunTests_NamedTests_RunsExactlyThose()
        {
            string results;
            using (var runner = new NUnitRunnerProxy())
            {
                // A name with no matching test is skipped without error, so only two test cases
                // come back.
                results = runner.RunTests(new[] { Sample("Passing"), Sample("Failing"), Sample("NoSuchTest") });
            }

            var testCases = XDocument.Parse(results).Descendants("test-case").Select(testCase => testCase.Attribute("name").Value);
            CollectionAssert.AreEquivalent(new[] { typeof(RunnerSamples).FullName + ".Passing", typeof(RunnerSamples).FullName + ".Failing" }, testCases.ToList());
        }

        [TestMethod]
        public void RunTests_NoTests_ReturnsEmptyString()
        {
            // No tests gives an empty string, not an empty results document.
            Assert.AreEqual(string.Empty, new TestExecuter().RunTests(new TestCaseDescriptor[0]));
        }

        [TestMethod]
        public void RunTests_EachOutcome_WrittenAsNUnit2Results()
        {
            string results = new TestExecuter().RunTests(new[] { Sample("Passing"), Sample("Failing"), Sample("Ignored"), Sample("Inconclusive"), Sample("NotRunnable") });

            // Keyed by the last dotted part of the full test name. The parameterised case keeps
            // its argument list, as NotRunnable(1).
            var testCases = XDocument.Parse(results).Descendants("test-case").ToDictionary(testCase => testCase.Attribute("name").Value.Split('.').Last());
            // Arguments are executed, result, success (null when the attribute is absent) and the
            // name of the single child element (null when there is none).
            AssertTestCase(testCases["Passing"], "True", "Success", "True", null);
            AssertTestCase(testCases["Failing"], "True", "Failure", "False", "failure");
            AssertTestCase(testCases["Ignored"], "False", "Ignored", null, "reason");
            AssertTestCase(testCases["Inconclusive"], "True", "Inconclusive", "False", "reason");
            AssertTestCase(testCases["NotRunnable(1)"], "False", "NotRunnable", null, "reason");
            StringAssert.Contains(testCases["Failing"].Element("failure").Element("stack-trace").Value, "RunnerSamples.Failing");
            // The assembly-level suite is named by the full path of the sample dll.
            Assert.AreEqual(SAMPLES_DLL, testCases["Passing"].Ancestors("test-suite").Single(suite => suite.Attribute("type").Value == "Assembly").Attribute("name").Value);
        }

        [TestMethod]
        public void UnRegister_LastClient_SignalsTheServerToEnd()
        {
            var executer = new TestExecuter();
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            executer.Register(first);
            executer.Register(second);

            executer.UnRegister(second);
            // WaitOne(0) checks the event without blocking, and one client is still registered.
            Assert.IsFalse(Program._lastClientLeft.WaitOne(0));

            executer.UnRegister(first);
            // The event is signalled only once both registered clients have unregistered.
            Assert.IsTrue(Program._lastClientLeft.WaitOne(0));
        }

        [TestMethod]
        public void Dispose_OnlyClient_ServerEnds()
        {
            new NUnitRunnerProxy().Dispose();

            // Polls up to 100 times at 100 ms, about ten seconds in all, for the process to exit.
            for (int wait = 0; wait < 100 && RunnerIsRunning(); wait++)
                Thread.Sleep(100);
            Assert.IsFalse(RunnerIsRunning());
        }

        private static TestCaseDescriptor Sample(string methodName)
        {
            return new TestCaseDescriptor(SAMPLES_DLL, typeof(RunnerSamples).FullName, methodName);
        }

        private static bool RunnerIsRunning()
        {
            // Scans the Linux /proc tree, which has one folder per process, for a command line
            // naming the runner executable.
            return Directory.GetDirectories("/proc").Select(folder => Path.Combine(folder, "cmdline"))
                .Any(cmdline => File.Exists(cmdline) && ReadQuietly(cmdline).Contains("RapidTest.TestRunner.exe"));
        }

        private static string ReadQuietly(string fileName)
        {
            // A process can end between listing and reading, so an IOException counts as an empty
            // command line.
            try
            {
                return File.ReadAllText(fileName);
            }
            catch (IOException)
            {
                return string.Empty;
            }
        }

        private static void AssertTestCase(XElement testCase, string executed, string result, string success, string details)
        {
            Assert.AreEqual(executed, testCase.Attribute("executed").Value);
            Assert.AreEqual(result, testCase.Attribute("result").Value);
            // Casting a missing XAttribute to string gives null instead of throwing.
            Assert.AreEqual(success, (string)testCase.Attribute("success"));
            Assert.AreEqual(details, testCase.Elements().Select(element => element.Name.LocalName).SingleOrDefault());
        }
    }
}
