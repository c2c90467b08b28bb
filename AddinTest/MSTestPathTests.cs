/*
 * Tests the MSTest path in two ways. The first is a Counter-sample session whose tests run through
 * an MSTest.exe located via the VS100COMNTOOLS variable. The second is a direct MSTestRunner check
 * of the command line the runner builds. Class setup points that variable at a folder beside the
 * install directory when the environment leaves it unset. The second test swaps the variable for a
 * temporary script and restores it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RapidTest.Addin;
using RapidTest.Addin.Descriptors;
using RapidTest.Addin.TestRunners;

namespace RapidTest.AddinTests.Jobs
{
    /// <summary>An MSTest solution: its tests run through MSTest.exe (the stand-in in stubs/MSTest).</summary>
    [TestClass]
    public class MSTestPathTests
    {
        private const string VS_TOOLS = "VS100COMNTOOLS";

        [ClassInitialize]
        public static void FindMSTest(TestContext context)
        {
            // An existing value is kept, so a machine with Visual Studio tools configured uses
            // those tools.
            if (Environment.GetEnvironmentVariable(VS_TOOLS) == null)
                Environment.SetEnvironmentVariable(VS_TOOLS, Path.GetFullPath(Path.Combine(Utils.GetInstallDir(), "../../stubs/MSTest/Common7/Tools")));
        }

        [TestMethod]
        public void HandleBuildFinishedEvent_MSTestSolution_RunsThroughMSTest()
        {
            using (var session = new AddinSession("Counter"))
            {
                session.DevEnv.OpenSolution();
                session.DevEnv.Build();
                StringAssert.EndsWith(session.DevEnv.BuildPaneText, "========== RapidTest: 2 passed, 0 failed, 0 skipped ==========\n");

                // Makes the Increment test expect 2, so it fails.
                session.EditLine("Counter.Tests/CounterTests.cs", 13, "            Assert.AreEqual(2, counter.Count);");
                // The value is the same as before, but the edit marks Reset as changed, so the
                // Reset test reruns and passes: 1 passed, 1 failed.
                session.EditLine("Counter/Counter.cs", 14, "            Count = 1 - 1;");
                session.DevEnv.Build();

                StringAssert.EndsWith(session.DevEnv.BuildPaneText, "========== RapidTest: 1 passed, 1 failed, 0 skipped ==========\n");
                StringAssert.StartsWith(session.DevEnv.ErrorListItems[0], Path.Combine(session.Folder, "Counter.Tests/CounterTests.cs") + "(13): Test 'Counter.Tests.CounterTests.Increment_Once_CountIsOne' Failed:");
            }
        }

        [TestMethod]
        public void RunTests_SeveralDllsAndTests_OneContainerPerDllAndOneTestEach()
        {
            string folder = Path.Combine(Path.GetTempPath(), "RapidTest.MSTest", Guid.NewGuid().ToString("N"));
            // The script is placed under Common7/IDE while the variable names Common7/Tools, and
            // the test expects the runner to resolve MSTest.exe from that layout.
            string msTest = Path.Combine(folder, "Common7/IDE/MSTest.exe");
            string arguments = Path.Combine(folder, "arguments");
            Directory.CreateDirectory(Path.GetDirectoryName(msTest));
            Directory.CreateDirectory(Utils.GetWorkingPath());
            // A shell script named MSTest.exe. It writes each argument on its own line to the
            // arguments file, and writes <TestRun /> to the path after the first colon of its
            // first argument, which is /resultsfile:path.
            File.WriteAllText(msTest, "#!/bin/sh\nprintf '%s\\n' \"$@\" > '" + arguments + "'\necho '<TestRun />' > \"${1#*:}\"\n");
            // Without the execute bit, the process could not start.
            Process.Start("chmod", "+x " + msTest).WaitForExit();
            string savedTools = Environment.GetEnvironmentVariable(VS_TOOLS);
            Environment.SetEnvironmentVariable(VS_TOOLS, Path.Combine(folder, "Common7/Tools"));
            var tests = new List<TestCaseDescriptor>
                            {
                                new TestCaseDescriptor("/tests/A.dll", "A.ClassA", "Test1"),
                                new TestCaseDescriptor("/tests/B.dll", "B.ClassB", "Test2"),
                                new TestCaseDescriptor("/tests/A.dll", "A.ClassA", "Test3")
                            };
            try
            {
                using (var runner = new MSTestRunner())
                {
                    Assert.AreEqual("<TestRun />\n", runner.RunTests(tests));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable(VS_TOOLS, savedTools);
            }

            // Expects one /testcontainer per distinct dll in first-seen order (A.dll appears once
            // although two tests use it), then one /test per test in input order as Class.Method.
            var expected = new[] { "/resultsfile:" + MSTestRunner.ResultFile, "/nologo", "/noisolation", "/testcontainer:/tests/A.dll", "/testcontainer:/tests/B.dll",
                                   "/test:A.ClassA.Test1", "/test:B.ClassB.Test2", "/test:A.ClassA.Test3" };
            CollectionAssert.AreEqual(expected, File.ReadAllLines(arguments));
            // The runner returned the results file's text, and the file must be gone afterwards.
            Assert.IsFalse(File.Exists(MSTestRunner.ResultFile));
            Directory.Delete(folder, true);
        }
    }
}
