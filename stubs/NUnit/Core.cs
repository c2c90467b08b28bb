// Stand-in for NUnit 2's NUnit.Core types that RapidTest.TestRunner uses: a test package,
// the tree of results of a run, and the listener it passes. The tests themselves run on NUnit 3.
using System;
using System.Collections.Generic;

namespace NUnit.Core
{
    /// <summary>The assemblies to load for one run.</summary>
    public class TestPackage
    {
        public TestPackage(string name)
        {
            Name = name;
            Assemblies = new List<string>();
        }

        public string Name { get; private set; }

        public IList<string> Assemblies { get; private set; }
    }

    /// <summary>A listener that is told nothing.</summary>
    public class NullListener
    {
    }

    /// <summary>
    /// The result of a suite or of a test case, with NUnit 2's names: suite types Project, Assembly,
    /// Namespace, TestFixture, ParameterizedTest; result states Success, Failure, Error, Ignored,
    /// NotRunnable, Inconclusive, Skipped, Cancelled.
    /// </summary>
    [Serializable]
    public class TestResult
    {
        public TestResult(string suiteType, string name)
        {
            SuiteType = suiteType;
            Name = name;
            ResultState = "Success";
            Executed = true;
            Message = string.Empty;
            StackTrace = string.Empty;
            Results = new List<TestResult>();
        }

        /// <summary>The suite's type; null for a test case.</summary>
        public string SuiteType { get; set; }

        public string Name { get; set; }

        public string ResultState { get; set; }

        public bool Executed { get; set; }

        public string Message { get; set; }

        public string StackTrace { get; set; }

        public double Time { get; set; }

        public int AssertCount { get; set; }

        public IList<TestResult> Results { get; private set; }

        public bool IsSuccess
        {
            get { return ResultState == "Success"; }
        }

        public IEnumerable<TestResult> TestCases
        {
            get
            {
                if (SuiteType == null)
                {
                    yield return this;
                    yield break;
                }
                foreach (var child in Results)
                    foreach (var testCase in child.TestCases)
                        yield return testCase;
            }
        }
    }
}
