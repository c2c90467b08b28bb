/*
 * Parses an NUnit 2 results document, from a file or a string, and after each parse exposes the
 * passing count and one FailureData for each failing test case. Every test case is checked in turn
 * for passing and for failing, and each failure gets a descriptor made from the enclosing Assembly
 * suite and the case's name.
 */
namespace RapidTest.Addin.ResultParsers
{
    using log4net;
    using RapidTest.Addin.Descriptors;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>Reads NUnit 2's result XML, as RapidTest.TestRunner.exe returns it.</summary>
    internal class NUnitResultParser : IResultParser
    {
        private static ILog _log = LogManager.GetLogger(typeof(NUnitResultParser));
        /// <summary>
        /// Result values that count as a failure when a test case carries a result attribute.
        /// </summary>
        private static readonly string[] _FailedResults = new[] { "Failure", "Error", "NotRunnable", "Inconclusive" };
        private int _numOfPassingTests;
        /// <summary>
        /// Null until a parse succeeds, so NumberOfFailing and GetFailures are only usable after
        /// parsing; each parse replaces both counts.
        /// </summary>
        private IList<FailureData> _Failures;

        public void ParseResultFile(string fileName)
        {
            if (!File.Exists(fileName))
            {
                // Checked up front so a missing file throws ArgumentException rather than the
                // loader's own exception.
                throw new ArgumentException("NUnit Result file was not found");
            }
            ParseResults(XDocument.Load(fileName));
        }

        public void ParseResults(string xmlResults)
        {
            _log.Debug(xmlResults);
            ParseResults(XDocument.Parse(xmlResults));
        }

        public int NumberOfFailing
        {
            get { return _Failures.Count; }
        }

        public int NumberPassing
        {
            get { return _numOfPassingTests; }
        }

        public IList<FailureData> GetFailures()
        {
            return _Failures;
        }

        private void ParseResults(XDocument results)
        {
            VerifyNUnitFile(results);
            // Descendants finds test cases however deeply the suites are nested.
            var testCases = results.Descendants("test-case").ToList();
            _numOfPassingTests = testCases.Count(testCase => Passed(testCase));
            // A test case that is neither passing nor failing, such as an ignored one, is counted
            // in neither list.
            _Failures = testCases.Where(testCase => HasFailed(testCase)).Select(testCase => CreateFailure(testCase)).ToList();
            _log.Debug(string.Format("Found {0} passing and {1} failing tests in results", _numOfPassingTests, _Failures.Count));
        }

        private static void VerifyNUnitFile(XDocument results)
        {
            // Any document whose root is not test-results is rejected before counting.
            if (results.Root == null || results.Root.Name.LocalName != "test-results")
                throw new ApplicationException("Result File in Wrong Format");
        }

        private static bool Passed(XElement testCase)
        {
            // The string casts give null for a missing attribute, so a test case without executed
            // or success is not counted as passing.
            return (string)testCase.Attribute("executed") == "True" && (string)testCase.Attribute("success") == "True";
        }

        private static bool HasFailed(XElement testCase)
        {
            // When a result attribute is present it alone decides; the executed and success pair
            // is only the fallback.
            var result = testCase.Attribute("result");
            if (result != null)
                return _FailedResults.Contains(result.Value);
            return (string)testCase.Attribute("executed") == "True" && (string)testCase.Attribute("success") == "False";
        }

        private static FailureData CreateFailure(XElement testCase)
        {
            // Failed tests carry details in failure, not-run ones in reason; with neither, message
            // and stack are empty strings.
            var details = testCase.Element("failure") ?? testCase.Element("reason");
            string message = details == null ? string.Empty : (string)details.Element("message") ?? string.Empty;
            string stack = details == null ? string.Empty : (string)details.Element("stack-trace") ?? string.Empty;
            return new FailureData(message.Trim(), stack, GetTestDescriptor(testCase));
        }

        private static TestCaseDescriptor GetTestDescriptor(XElement testCase)
        {
            // Ancestors goes outward from the test case, so the nearest suite of type Assembly
            // gives the dll path; with none the path is empty.
            var assembly = testCase.Ancestors("test-suite").FirstOrDefault(suite => (string)suite.Attribute("type") == "Assembly");
            string assemblyPath = assembly == null ? string.Empty : assembly.Attribute("name").Value;

            string name = testCase.Attribute("name").Value;
            // Arguments of a parameterized case are cut off first: Ns.Calc.Divide(6,3) becomes
            // Ns.Calc.Divide, so its dots and commas cannot split the name.
            int argumentsStart = name.IndexOf('(');
            if (argumentsStart >= 0)
                name = name.Substring(0, argumentsStart);
            // The last dot splits class from method: Ns.Calc and Divide. A name with no dot makes
            // Substring(0, -1) throw.
            int methodStart = name.LastIndexOf('.');
            return new TestCaseDescriptor(assemblyPath, name.Substring(0, methodStart), name.Substring(methodStart + 1));
        }
    }
}
