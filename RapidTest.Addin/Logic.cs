/*
 * Coordinates the add-in while enabled: code changes go to the test selector, and after each
 * successful build the selected tests, minus excluded dlls, are run and their results shown in the
 * IDE and fed back to the selector. Solution open and close load and store the selector's data and
 * create or drop the per-solution configuration. Running picks a runner and result parser for the
 * solution's test framework.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EnvDTE80;
using log4net;
using RapidTest.Addin.CodeChanges;
using RapidTest.Addin.Configuration;
using RapidTest.Addin.Descriptors;
using RapidTest.Addin.DTEEventHandlers;
using RapidTest.Addin.ExtensionMethods;
using RapidTest.Addin.IDEOutput;
using RapidTest.Addin.ResultParsers;
using RapidTest.Addin.TestRunners;
using RapidTest.Addin.TestSelection;

namespace RapidTest.Addin
{
    /// <summary>
    /// What the add-in does with Visual Studio's events: tracks the code changes, and after each
    /// successful build runs the tests they affect and reports them.
    /// </summary>
    internal class Logic
    {
        private static ILog _log = LogManager.GetLogger(typeof(Logic));

        private readonly DTE2 _dte;
        /// <summary>
        /// _config is null while no solution is open; RemoveExcludedTests and Shutdown use that as
        /// the signal.
        /// </summary>
        private readonly AddinState _state = new AddinState();
        private readonly ITestSelector _testSelector;
        private readonly IIdeOutputHandler _ideOutput;
        private IConfig _config;

        public Logic(DTE2 dte)
        {
            _dte = dte;
            _testSelector = new TestSelector(dte);
            _ideOutput = new VSIdeHandler(dte);
        }

        public bool Enabled
        {
            get { return _state.Enabled; }
            set
            {
                if (value)
                    _state.Enable();
                else
                    _state.Disable();
            }
        }

        public void HandleCodeChange(ICodeChange change)
        {
            // While disabled, changes are dropped rather than queued, so edits made then never
            // select tests.
            if (!Enabled)
                return;
            _testSelector.CodeChanged(change);
        }

        public void HandleBuildFinishedEvent()
        {
            if (!Enabled)
                return;

            // A failed build leaves the change data untouched, so the same tests are picked again
            // after the next successful build.
            if (BuildState.GetCompilationStatus(_dte) == BuildStatus.Failure)
            {
                _log.Info("Build failed - no tests are run");
                return;
            }

            try
            {
                // Order matters: exclusion before running, and run results passed back so the
                // selector can update its state; any exception is logged and reported instead of
                // escaping into the IDE's event handler.
                IList<TestCaseDescriptor> tests = RemoveExcludedTests(_testSelector.GetTestsToRun());
                IList<FailureData> failures = RunTests(tests);
                _testSelector.UpdateRunResult(failures);
            }
            catch (Exception e)
            {
                e.LogException();
                _ideOutput.ReportFailure("RapidTest failed to run the tests", e);
            }
        }

        public void SolutionOpened()
        {
            // The configuration is built from the solution name before the selector loads its
            // data.
            _config = new RapidTestConfiguration(new SolutionParser(_dte).SolutionName);
            _testSelector.LoadData();
        }

        public void SolutionClosed()
        {
            // Data is stored while the solution is still known, then the configuration is dropped
            // to mark no open solution.
            _testSelector.StoreData();
            _config = null;
        }

        public void UserReset()
        {
            _testSelector.ResetMapping();
        }

        public void Shutdown()
        {
            // Saves the selector data on shutdown only if a solution is still open, so data is not
            // stored twice after a normal close.
            if (_config != null)
                SolutionClosed();
        }

        private IList<TestCaseDescriptor> RemoveExcludedTests(IEnumerable<TestCaseDescriptor> tests)
        {
            // With no open solution nothing is excluded.
            if (_config == null)
                return tests.ToList();

            IList<string> excludedDlls = _config.ReadExcludedList();
            // Matching is on the file name only and is case-sensitive: a test in
            // C:\out\Slow.Tests.dll is excluded when the list holds Slow.Tests.dll.
            return tests.Where(test => !excludedDlls.Contains(Path.GetFileName(test.DllFileName))).ToList();
        }

        private IList<FailureData> RunTests(IList<TestCaseDescriptor> tests)
        {
            // RunStarted is always reported first, so each run, even an empty one, gets a matching
            // RunEnded.
            _ideOutput.RunStarted();
            // With no tests the error list is still cleared and zero counts reported, without
            // starting a runner.
            if (tests.Count == 0)
            {
                var noFailures = new List<FailureData>();
                _ideOutput.UpdateErrorList(noFailures);
                _ideOutput.RunEnded(0, 0, 0);
                return noFailures;
            }

            TestingFramework framework = new SolutionParser(_dte).GetTestingFramework();
            IResultParser parser = CreateResultParser(framework);
            // The using block disposes the runner even if running or parsing throws.
            using (IRunnerProxy runner = CreateRunner(framework))
            {
                parser.ParseResults(runner.RunTests(tests));
            }

            IList<FailureData> failures = parser.GetFailures();
            // Tests asked for but neither passing nor failing count as skipped: 10 tests, 6
            // passing and 2 failing give 2; Max keeps the count at zero when the parser reports
            // more results than tests were asked for.
            int skipped = Math.Max(0, tests.Count - parser.NumberPassing - parser.NumberOfFailing);
            _ideOutput.UpdateErrorList(failures);
            _ideOutput.RunEnded(parser.NumberPassing, parser.NumberOfFailing, skipped);
            return failures;
        }

        private static IRunnerProxy CreateRunner(TestingFramework framework)
        {
            // Every framework other than MSTest, Unknown included, falls back to NUnit, matching
            // CreateResultParser's choice.
            if (framework == TestingFramework.MSTest)
                return new MSTestRunner();
            return new NUnitRunnerProxy();
        }

        private static IResultParser CreateResultParser(TestingFramework framework)
        {
            if (framework == TestingFramework.MSTest)
                return new MSTestResultParser();
            return new NUnitResultParser();
        }
    }
}
