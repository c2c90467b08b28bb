/*
 * End-to-end tests of the add-in's jobs on the Calculator sample. Each test opens an AddinSession
 * and drives the IDE: it opens the solution, builds, edits lines, runs commands or disconnects. It
 * then checks the build pane, status bar, error list or stored data file. Every session works on
 * its own fresh copy of the sample, so edits never carry over between tests. The summary counts
 * show which tests the add-in chose to run: two means both sample tests, one means only the test
 * tied to the change, and zero means nothing was selected.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Extensibility;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RapidTest.Addin;
using VisualStudio;

namespace RapidTest.AddinTests.Jobs
{
    /// <summary>The add-in's jobs, each from the Visual Studio event that starts it.</summary>
    [TestClass]
    public class AddinJobsTests
    {
        /// <summary>
        /// Paths are relative to the copied sample folder. EditLine rewrites these files by line
        /// position, so the layout of the sample files must stay as it is.
        /// </summary>
        private const string TESTS_FILE = "Calculator.Tests/CalculatorTests.cs";
        private const string PRODUCTION_FILE = "Calculator/Calculator.cs";
        /// <summary>
        /// Expects 6 from 2 + 3, so the Add test fails once this line replaces its assertion.
        /// </summary>
        private const string FAILING_ADD_TEST_LINE = "            Assert.AreEqual(6, new Calculator().Add(2, 3));";
        /// <summary>
        /// This header appears in the build pane only when a test run starts, so tests assert its
        /// absence to show that nothing ran.
        /// </summary>
        private const string RUN_STARTED = "------ RapidTest: Test Execution Started ------";

        [TestMethod]
        public void OnConnection_VersionExpired_ShowsMessageAndBuildsNothing()
        {
            // Builds the IDE wrapper directly rather than through AddinSession, because this test
            // calls Connect.OnConnection itself and needs none of the add-in's parts set up
            // beforehand.
            var devEnv = new DevEnv(Path.Combine(Utils.GetInstallDir(), "Samples", "Calculator", "Calculator.sln"));
            int messageBoxes = 0;
            // Polls every 50 ms for the first open form, counts it and closes it through Invoke,
            // because a form must be closed on the thread that owns it. As a background thread, it
            // cannot keep the test process alive if no form ever appears.
            var reader = new Thread(() =>
                                        {
                                            while (Application.OpenForms.Count == 0)
                                                Thread.Sleep(50);
                                            Form messageBox = Application.OpenForms[0];
                                            messageBoxes++;
                                            messageBox.Invoke(new Action(messageBox.Close));
                                        }) { IsBackground = true };
            reader.Start();

            // OnConnection takes this argument by ref, so it must be held in a variable.
            Array custom = new object[0];
            new Connect().OnConnection(devEnv.Dte, ext_ConnectMode.ext_cm_AfterStartup, devEnv.AddIn, ref custom);

            Assert.AreEqual(1, messageBoxes);
            // A null caption means the add-in registered no RapidDisableEnable command.
            Assert.IsNull(devEnv.GetCommandCaption("RapidDisableEnable"));
        }

        [TestMethod]
        public void SolutionOpened_DataStoredAtClose_IsLoadedAgain()
        {
            using (var session = new AddinSession("Calculator"))
            {
                session.DevEnv.OpenSolution();
                session.DevEnv.Build();
                session.DevEnv.CloseSolution();
                // Closing the solution must have written the data file to the working directory.
                Assert.IsTrue(File.Exists(session.DataFile));

                session.DevEnv.OpenSolution();
                session.DevEnv.Build();

                // After reopening with the stored data and making no edits, the build selects no
                // tests, so every count is zero.
                StringAssert.EndsWith(session.DevEnv.BuildPaneText, "========== RapidTest: 0 passed, 0 failed, 0 skipped ==========\n");
            }
        }

        [TestMethod]
        public void LineChanged_InTestMethod_RunsThatTestOnly()
        {
            using (var session = new AddinSession("Calculator"))
            {
                session.DevEnv.OpenSolution();
                session.DevEnv.Build();

                // The new assertion still passes (3 + 2 is 5), so a count of one passed shows that
                // only the edited test ran.
                session.EditLine(TESTS_FILE, 11, "            Assert.AreEqual(5, new Calculator().Add(3, 2));");
                session.DevEnv.Build();

                StringAssert.EndsWith(session.DevEnv.BuildPaneText, "========== RapidTest: 1 passed, 0 failed, 0 skipped ==========\n");
            }
        }

        [TestMethod]
        public void HandleBuildFinishedEvent_FirstBuild_RunsAllTests()
        {
            using (var session = new AddinSession("Calculator"))
            {
                session.DevEnv.OpenSolution();

                // Build returns whether compilation succeeded.
                Assert.IsTrue(session.DevEnv.Build());

                StringAssert.Contains(session.DevEnv.BuildPaneText, RUN_STARTED);
                StringAssert.Contains(session.DevEnv.BuildPaneText, "========== RapidTest: 2 passed, 0 failed, 0 skipped ==========");
                // No data exists on the first build, so both sample tests run.
                Assert.AreEqual("Build succeded. RapidTest: 2 passed", session.DevEnv.StatusBarText);
            }
        }

        [TestMethod]
        public void HandleBuildFinishedEvent_FailingTest_ReportedWithFileAndLine()
        {
            using (var session = new AddinSession("Calculator"))
            {
                session.DevEnv.OpenSolution();
                // The edit happens before the first build, so both tests still run: Subtract
                // passes and Add fails, giving 1 passed and 1 failed.
                session.EditLine(TESTS_FILE, 11, FAILING_ADD_TEST_LINE);

                session.DevEnv.Build();

                string testsFile = Path.Combine(session.Folder, TESTS_FILE);
                StringAssert.Contains(session.DevEnv.BuildPaneText, "Test 'Calculator.Tests.CalculatorTests.Add_TwoNumbers_ReturnsSum'");
                // The build pane points at the failing assertion as (line,column), while the error
                // list uses (line) only.
                StringAssert.Contains(session.DevEnv.BuildPaneText, testsFile + "(11,0)");
                Assert.AreEqual(1, session.DevEnv.ErrorListItems.Count);
                StringAssert.StartsWith(session.DevEnv.ErrorListItems[0], testsFile + "(11): Test 'Calculator.Tests.CalculatorTests.Add_TwoNumbers_ReturnsSum' Failed:");
                // A failing test turns the status to Build failed even though compilation
                // succeeded.
                Assert.AreEqual("Build failed. RapidTest: 1 passed, 1 failed, 0 skipped", session.DevEnv.StatusBarText);
            }
        }

        [TestMethod]
        public void HandleBuildFinishedEvent_TestFailedLastRun_RunsItAgain()
        {
            using (var session = new AddinSession("Calculator"))
            {
                session.DevEnv.OpenSolution();
                session.EditLine(TESTS_FILE, 11, FAILING_ADD_TEST_LINE);
                session.DevEnv.Build();

                // There is no edit between the two builds, yet the test that failed last time runs
                // again on its own: 0 passed, 1 failed.
                session.DevEnv.Build();

                StringAssert.EndsWith(session.DevEnv.BuildPaneText, "========== RapidTest: 0 passed, 1 failed, 0 skipped ==========\n");
            }
        }

        [TestMethod]
        public void HandleBuildFinishedEvent_BuildFailed_RunsNothing()
        {
            using (var session = new AddinSession("Calculator"))
            {
                session.DevEnv.OpenSolution();
                // Leaves a syntax error in Add, so compilation fails.
                session.EditLine(PRODUCTION_FILE, 7, "            return a + ;");

                Assert.IsFalse(session.DevEnv.Build());

                Assert.IsFalse(session.DevEnv.BuildPaneText.Contains(RUN_STARTED));
            }
        }

        [TestMethod]
        public void HandleBuildFinishedEvent_TestDllExcluded_RunsNothing()
        {
            using (var session = new AddinSession("Calculator"))
            {
                session.DevEnv.OpenSolution();
                // Written after the solution opens and before the build, replacing whatever
                // configuration file is there. The Dll entry names the test assembly by its file
                // name only.
                File.WriteAllText(session.ConfigFile, "<RapidTest><ExcludedTestDlls><Dll>Calculator.Tests.dll</Dll></ExcludedTestDlls></RapidTest>");

                session.DevEnv.Build();

                StringAssert.EndsWith(session.DevEnv.BuildPaneText, "========== RapidTest: 0 passed, 0 failed, 0 skipped ==========\n");
            }
        }

        [TestMethod]
        public void HandleBuildFinishedEvent_RunFails_ReportedInBuildPane()
        {
            using (var session = new AddinSession("Calculator"))
            {
                session.DevEnv.OpenSolution();
                // XDocument.Load cannot parse this content, so reading the configuration throws
                // during the run.
                File.WriteAllText(session.ConfigFile, "not xml");

                session.DevEnv.Build();

                // Checks only the prefix, because the rest is the exception's message.
                StringAssert.Contains(session.DevEnv.BuildPaneText, "RapidTest failed to run the tests: ");
            }
        }

        [TestMethod]
        public void HandleBuildFinishedEvent_ProductionMethodChanged_RunsTheTestsThroughIt()
        {
            using (var session = new AddinSession("Calculator"))
            {
                session.DevEnv.OpenSolution();
                session.DevEnv.Build();

                // The result is the same but the text differs. The change inside Add selects the
                // tests recorded as running through Add, which here is only the Add test.
                session.EditLine(PRODUCTION_FILE, 7, "            return b + a;");
                session.DevEnv.Build();

                StringAssert.EndsWith(session.DevEnv.BuildPaneText, "========== RapidTest: 1 passed, 0 failed, 0 skipped ==========\n");
            }
        }

        [TestMethod]
        public void RapidReset_AfterRun_AllTestsRunOnNextBuild()
        {
            using (var session = new AddinSession("Calculator"))
            {
                session.DevEnv.OpenSolution();
                session.DevEnv.Build();

                // RunCommand returns whether the command reported itself as handled.
                Assert.IsTrue(session.RunCommand("RapidReset"));
                session.DevEnv.Build();

                // Reset discards what the first run recorded, so the next build runs both tests
                // again even though nothing changed.
                StringAssert.EndsWith(session.DevEnv.BuildPaneText, "========== RapidTest: 2 passed, 0 failed, 0 skipped ==========\n");
            }
        }

        [TestMethod]
        public void RapidDisableEnable_Disabled_TracksAndRunsNothingUntilEnabled()
        {
            using (var session = new AddinSession("Calculator"))
            {
                session.DevEnv.OpenSolution();
                session.DevEnv.Build();

                // Turns the add-in off, and the command caption flips to offer the opposite
                // action.
                session.RunCommand("RapidDisableEnable");
                Assert.AreEqual("Enable Rapid-Dev", session.DevEnv.GetCommandCaption("RapidDisableEnable"));
                session.EditLine(TESTS_FILE, 11, FAILING_ADD_TEST_LINE);
                // The build pane keeps text from earlier builds, so only the text appended after
                // this point is checked for a run header.
                string paneBeforeBuild = session.DevEnv.BuildPaneText;
                session.DevEnv.Build();
                Assert.IsFalse(session.DevEnv.BuildPaneText.Substring(paneBeforeBuild.Length).Contains(RUN_STARTED));

                session.RunCommand("RapidDisableEnable");
                Assert.AreEqual("Disable Rapid-Dev", session.DevEnv.GetCommandCaption("RapidDisableEnable"));
                session.DevEnv.Build();
                // After re-enabling, the build runs on the change tracked while the add-in was
                // disabled: both tests run, and the edited Add test fails.
                StringAssert.EndsWith(session.DevEnv.BuildPaneText, "========== RapidTest: 1 passed, 1 failed, 0 skipped ==========\n");
            }
        }

        [TestMethod]
        public void Disconnect_SolutionOpen_StoresTrackedChanges()
        {
            using (var session = new AddinSession("Calculator"))
            {
                session.DevEnv.OpenSolution();
                // This text equals the current body, yet the edit still records a change to
                // Subtract.
                session.EditLine(PRODUCTION_FILE, 12, "            return a - b;");

                session.Disconnect();

                // The stored element has the form MethodChange.CreateChangeElement writes, with
                // the class's full name and the method name as attributes.
                StringAssert.Contains(File.ReadAllText(session.DataFile), "<MethodChange Class=\"Calculator.Calculator\" Method=\"Subtract\" />");
            }
        }
    }
}
