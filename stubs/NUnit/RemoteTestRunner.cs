// Part of the stand-in for NUnit 2's runner API: runs in a test assembly's own AppDomain,
// where NUnit 3 runs the named tests, and turns NUnit 3's results into NUnit 2's.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NUnit.Core;
using NUnit.Framework.Api;
using NUnit.Framework.Interfaces;
using NUnit.Framework.Internal;
using TestResult = NUnit.Core.TestResult;

namespace NUnit.Util
{
    public class RemoteTestRunner : MarshalByRefObject
    {
        public TestResult Run(string assemblyPath, string[] testNames)
        {
            var runner = new NUnitTestAssemblyRunner(new DefaultTestAssemblyBuilder());
            runner.Load(assemblyPath, new Dictionary<string, object>());
            var filter = new XElement("filter", new XElement("or", testNames.Select(name => new XElement("test", name))));
            return Convert(runner.Run(TestListener.NULL, TestFilter.FromXml(filter.ToString())));
        }

        public static bool IsFailure(string resultState)
        {
            return resultState == "Failure" || resultState == "Error" || resultState == "NotRunnable";
        }

        private static TestResult Convert(ITestResult result)
        {
            var converted = new TestResult(GetSuiteType(result.Test), GetName(result.Test))
                                {
                                    ResultState = GetResultState(result.ResultState),
                                    Message = result.Message ?? string.Empty,
                                    StackTrace = result.StackTrace ?? string.Empty,
                                    Time = result.Duration,
                                    AssertCount = result.AssertCount
                                };
            converted.Executed = converted.ResultState != "Ignored" && converted.ResultState != "Skipped" && converted.ResultState != "NotRunnable";
            foreach (var child in result.Children)
            {
                converted.Results.Add(Convert(child));
            }
            return converted;
        }

        private static string GetSuiteType(ITest test)
        {
            if (!test.IsSuite)
                return null;
            // NUnit 3 reports namespace suites as TestSuite and parameterized methods as
            // ParameterizedMethod, which NUnit 2 calls Namespace and ParameterizedTest; types
            // named alike in both, such as Assembly and TestFixture, pass through unchanged.
            switch (test.TestType)
            {
                case "TestSuite":
                    return "Namespace";
                case "ParameterizedMethod":
                    return "ParameterizedTest";
                default:
                    return test.TestType;
            }
        }

        private static string GetName(ITest test)
        {
            if (!test.IsSuite || test.TestType == "Assembly")
                return test.FullName;
            return test.Name;
        }

        private static string GetResultState(ResultState state)
        {
            switch (state.Status)
            {
                case TestStatus.Passed:
                    return "Success";
                case TestStatus.Inconclusive:
                    return "Inconclusive";
                case TestStatus.Skipped:
                    return state.Label == "Ignored" ? "Ignored" : "Skipped";
                default:
                    if (state.Label == "Invalid")
                        return "NotRunnable";
                    if (state.Label == "Error" || state.Label == "Cancelled")
                        return state.Label;
                    return "Failure";
            }
        }
    }
}
