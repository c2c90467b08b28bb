/*
 * Decides which tests to run after a build and keeps the data that this decision needs.
 * GetTestsToRun compares the solution's current tests with the stored ones. It then combines new
 * tests, tests that failed last time and tests linked to recorded code changes, and drops deleted
 * tests. CodeChanged records edits between runs. UpdateRunResult clears those edits, stores the
 * failures and the test-to-method mappings read from the profiler's file, and saves everything to
 * a per-solution data file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EnvDTE80;
using RapidTest.Addin.CodeChanges;
using RapidTest.Addin.Descriptors;
using RapidTest.Addin.ResultParsers;

namespace RapidTest.Addin.TestSelection
{
    internal class TestSelector : ITestSelector
    {
        /// <summary>
        /// Gets data file name
        /// </summary>
        private string DataFileName
        {
            get
            {
                // For example, a solution named Shop is stored in Shop.data inside the configured
                // working directory.
                return Path.Combine
                    (
                        Utils.GetWorkingPath(),
                        _solutionParser.SolutionName + ".data"
                    );
            }
        }

        public TestSelector(DTE2 dte)
        {
            _solutionParser = new SolutionParser(dte);
            _DataLayer = new DataLayer(dte);
            _dte = dte;
        }

        public IEnumerable<TestCaseDescriptor> GetTestsToRun()
        {
            _log.Debug("Asked For test to run");

            IEnumerable<TestCaseDescriptor> newTests;
            IEnumerable<TestCaseDescriptor> deletedTests;

            // This step must run first, because it supplies the new and deleted lists that the
            // later steps use.
            UpdateExistingTests(out newTests, out deletedTests);
            var testList = ConcatFailingTests(newTests);
            testList = ConcatAffectedTests(testList);
            // Deleted tests are removed last, so a test that is still listed as failing or
            // affected is not run.
            testList = RemoveDeletedTests(testList, deletedTests);

            // testList is a deferred LINQ query, so this Count, the logging loop and the caller
            // each enumerate it again.
            _log.Debug(string.Format("Found {0} Tests to be executed", testList.Count()));
            PrintTestsNames(testList);

            return testList;
        }

        public void UpdateRunResult(IEnumerable<FailureData> failures)
        {
            // Recorded changes are cleared, so the next selection sees only edits made after this
            // run.
            _DataLayer.ClearChanges();
            IList<TestCaseDescriptor> failedTests = GetFailedTestDescriptors(failures);
            _DataLayer.UpdateFailures(failedTests);


            //Mapping tests to methods information gatherd from profiler
            IList<TestData> mappings = LoadDataFromProfiler();
            foreach (var testData in mappings)
            {
                _DataLayer.UpdateTestMapping(testData.Test, testData.Methods);
            }
            // The failures, the mappings and the cleared change list are saved together.
            _DataLayer.Save(DataFileName);
        }

        public void CodeChanged(ICodeChange change)
        {
            _log.Debug("got new code change: " + change);
            _DataLayer.AddCodeChange(change);
        }

        public void StoreData()
        {
            _DataLayer.Save(DataFileName);
        }

        public void LoadData()
        {
            try
            {
                // Exceptions other than ArgumentException still propagate to the caller.
                _DataLayer.LoadData(DataFileName);
            }
            catch(ArgumentException)
            {
                // OK, Solutions just have not test data saved!
                return;
            }
        }

        public void ResetMapping()
        {
            _DataLayer.Reset();
        }

        /// <summary>
        /// The data layer diffs the solution's current tests against the stored ones, which yields
        /// the new and deleted tests.
        /// </summary>
        private void UpdateExistingTests(out IEnumerable<TestCaseDescriptor> newTests, out IEnumerable<TestCaseDescriptor> deletedTests)
        {
            IList<TestCaseDescriptor> currentTests = GetAllTestsInSolution();
            _DataLayer.UpdateExistingTests(currentTests, out newTests, out deletedTests);

            _log.Debug(string.Format("Found {0} new Tests and {1} deleted tests", newTests.Count(), deletedTests.Count()));
            _log.Debug("New Tests");
            PrintTestsNames(newTests);
            _log.Debug("deleted Tests");
            PrintTestsNames(deletedTests);
        }

        private IList<TestCaseDescriptor> GetAllTestsInSolution()
        {
            return _solutionParser.GetAllTestsInSolution();
        }

        private IEnumerable<TestCaseDescriptor> ConcatFailingTests(IEnumerable<TestCaseDescriptor> newTests)
        {
            IEnumerable<TestCaseDescriptor> failingTests = _DataLayer.GetFailingTests();

            _log.Debug(string.Format("Found {0} Failing Tests", failingTests.Count()));
            PrintTestsNames(failingTests);

            // Distinct relies on TestCaseDescriptor equality, so a test that is both new and
            // failing appears only once.
            return newTests.Concat(failingTests).Distinct();
        }

        private IEnumerable<TestCaseDescriptor> ConcatAffectedTests(IEnumerable<TestCaseDescriptor> testList)
        {
            var affectedTests = new List<TestCaseDescriptor>();
            IEnumerable<ICodeChange> changes = _DataLayer.GetChanges();
            foreach (var change in changes)
            {
                // Each change works out its own affected tests, given the IDE and the data layer.
                affectedTests.AddRange(change.GetAffectedTests(_dte, _DataLayer));
            }

            _log.Debug(string.Format("Found {0} affected Tests", affectedTests.Count()));
            PrintTestsNames(affectedTests);
            return testList.Concat(affectedTests).Distinct();
        }

        private IEnumerable<TestCaseDescriptor> RemoveDeletedTests(IEnumerable<TestCaseDescriptor> testList, IEnumerable<TestCaseDescriptor> deletedTests)
        {
            _log.Debug("Removing Deleted Tests");
            // When nothing was deleted, the list is returned as it is, with no filter added.
            if (deletedTests.Count() == 0) return testList;

            return testList.Where(test => !deletedTests.Contains(test));
        }

        private IList<TestCaseDescriptor> GetFailedTestDescriptors(IEnumerable<FailureData> failures)
        {
            var failedTestDescriptors = new List<TestCaseDescriptor>();
            foreach (FailureData failure in failures)
            {
                failedTestDescriptors.Add(failure.TestDescriptor);
            }
            return failedTestDescriptors;
        }

        private IList<TestData> LoadDataFromProfiler()
        {
            var parser = new ProfilerParser();
            parser.LoadData(ProfilerFileName);
            return parser.Data;
        }

        private string ProfilerFileName
        {
            get
            {
                // The profiler's output file has a fixed name in the working directory.
                return Path.Combine(Utils.GetWorkingPath(), "RapidTest.Profiler.data");
            }
        }

        /// <summary>
        /// Logs each test, tab-indented, at Debug level; it is used for every list here, not only
        /// for failing tests.
        /// </summary>
        private void PrintTestsNames(IEnumerable<TestCaseDescriptor> failingTests)
        {
            foreach (var test in failingTests)
            {
                _log.Debug("\t" + test);
            }
        }

        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof (TestSelector));

        private SolutionParser _solutionParser;
        private IDataLayer _DataLayer;
        private DTE2 _dte;
    }
}
