/*
 * Declares a selector that chooses tests to run, takes run failures and code changes as input, and
 * stores, loads or resets its data.
 */
using System.Collections.Generic;

using log4net;

using RapidTest.Addin.Descriptors;
using RapidTest.Addin.CodeChanges;
using RapidTest.Addin.ResultParsers;

namespace RapidTest.Addin.TestSelection
{
    interface ITestSelector
    {
        IEnumerable<TestCaseDescriptor> GetTestsToRun();

        void UpdateRunResult(IEnumerable<FailureData> failures);

        void CodeChanged(ICodeChange change);

        void StoreData();

        void LoadData();

        void ResetMapping();
    }
}
