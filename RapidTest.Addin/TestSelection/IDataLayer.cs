/*
 * Declares the store behind test selection: a mapping from tests to the methods they pass through,
 * the failing tests, and a list of code changes, all of which can be updated, cleared, saved to a
 * file or loaded from one.
 */
using System.Collections.Generic;
using RapidTest.Addin.CodeChanges;
using RapidTest.Addin.Descriptors;

namespace RapidTest.Addin.TestSelection
{
    interface IDataLayer
    {
        IList<TestCaseDescriptor> GetTestsRunningThroughMethod(MethodDescriptor method);
        /// <summary>
        /// Overload for querying several methods in one call.
        /// </summary>
        IList<TestCaseDescriptor> GetTestsRunningThroughMethod(IList<MethodDescriptor> methodsList);
        
        IEnumerable<TestCaseDescriptor> GetFailingTests();

        IEnumerable<ICodeChange> GetChanges();

        void UpdateFailures(IEnumerable<TestCaseDescriptor> newFailedTestCases);
        void UpdateTestMapping(TestCaseDescriptor test, IEnumerable<MethodDescriptor> methods);
        void AddCodeChange(ICodeChange change);
        
        /// <summary>
        /// Both out parameters must be assigned by any implementation before it returns, so callers
        /// always get the added and removed sets.
        /// </summary>
        void UpdateExistingTests(IEnumerable<TestCaseDescriptor> newExistingTests,
                                                         out IEnumerable<TestCaseDescriptor> newTests,
                                                         out IEnumerable<TestCaseDescriptor> removedTests);

        void ClearChanges();
        void Reset();

        void Save(string fileName);
        void LoadData(string fileName);
    }
}
