/*
 * Reads an MSTest .trx result document, either from a file or from an XML string, and exposes the
 * run's total, passing and failing counts plus details of each failed test. Both entry points
 * funnel into the private ParseResults. It first checks that the document is a TeamTest 2010 run,
 * then reads the total from the Counters element, and finally rebuilds the failure list. Elements
 * are matched by local name, so XML namespaces do not affect lookups. The counts and the failure
 * list are only meaningful after a parse call; before one, _Failures is null.
 */
namespace RapidTest.Addin.ResultParsers
{
    using log4net;
    using RapidTest.Addin.Descriptors;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Xml.Linq;

    internal class MSTestResultParser : IResultParser
    {
        private static ILog _log = LogManager.GetLogger(typeof(MSTestResultParser));
        /// <summary>
        /// Taken from the Counters total attribute, which includes tests that did not pass.
        /// </summary>
        private int _numOfExecutedTests;
        private IList<FailureData> _Failures;

        public void ParseResultFile(string fileName)
        {
            XDocument results = LoadResultFile(fileName);
            ParseResults(results);
        }

        public void ParseResults(string xmlResults)
        {
            _log.Debug(xmlResults);
            XDocument results = XDocument.Parse(xmlResults);
            ParseResults(results);
        }

        public int NumberOfFailing
        {
            get
            {
                return _Failures.Count;
            }
        }

        public int NumberPassing
        {
            get
            {
                // Passing is derived as the total minus every result counted as failing (Failed,
                // Timeout, Error, NotRunnable or Inconclusive); for example, a total of 10 with 3
                // such results gives 7.
                return _numOfExecutedTests - NumberOfFailing;
            }
        }

        public IList<FailureData> GetFailures()
        {
            return _Failures;
        }

        private static XDocument LoadResultFile(string fileName)
        {
            if (!File.Exists(fileName))
            {
                // A missing file is reported as an ArgumentException before any XML is loaded.
                throw new ArgumentException("MSTest Result file was not found");
            }
            return XDocument.Load(fileName);
        }

        private void ParseResults(XDocument results)
        {
            _log.Debug("Parsing Results");

            // Verification comes first so that a document that is not an MSTest result fails with
            // the format error, rather than with a lookup exception from the later steps.
            VerifyMSTestFile(results);
            ParseRunSummary(results);
            _log.Debug(string.Format("Found {0} executing tests in results", _numOfExecutedTests));
            ParseFailures(results);
            _log.Debug(string.Format("Found {0} failing tests in results", _Failures.Count));
        }

        private static void VerifyMSTestFile(XDocument results)
        {
            try
            {
                // Exactly one TestRun element is required; none or several make Single throw, and
                // the catch turns that into the same format error.
                var testRun = results.Descendants().Where(metric => metric.Name.LocalName == "TestRun").Single();
                // xmlns is the default-namespace declaration; if it is absent, Value throws on
                // null, which also ends up as the format error.
                if (testRun.Attribute("xmlns").Value != "http://microsoft.com/schemas/VisualStudio/TeamTest/2010")
                    throw new ApplicationException("Result File in Wrong Format");
            }
            catch
            {
                throw new ApplicationException("Result File in Wrong Format");
            }
        }

        private void ParseRunSummary(XDocument results)
        {
            // Single throws unless the document holds exactly one ResultSummary element and
            // exactly one Counters element.
            var resultSummary = results.Descendants().Where(elem => elem.Name.LocalName == "ResultSummary").Single();
            var counters = results.Descendants().Where(elem => elem.Name.LocalName == "Counters").Single();
            // Int16.Parse caps the total at 32767; a larger value throws OverflowException.
            _numOfExecutedTests = Int16.Parse(counters.Attribute("total").Value);
        }

        private void ParseFailures(XDocument results)
        {
            // A new list is created on each parse, so failures from an earlier parse do not build
            // up.
            _Failures = new List<FailureData>();
            var unittest = SelectAllTestCaseWithFailures(results);

            foreach (var item in unittest)
            {

                // A result is linked to its definition by matching the result's testId against a
                // UnitTest element's id.
                TestCaseDescriptor test = GetTestDescriptor(item, results.Root);
                string stack = GetStack(item);
                string message = GetMessage(item);
                _Failures.Add(new FailureData(message, stack, test));
            }
        }

        private TestCaseDescriptor GetTestDescriptor(XElement item, XElement root)
        {
            string testId = GetTestId(item);
            var unittest = GetUnitTestElementByID(root, testId);
            // The matching UnitTest must contain exactly one TestMethod descendant, or Single
            // throws.
            var testMethodElem = unittest.Descendants().Where(elem => elem.Name.LocalName == "TestMethod").Single();
            string testMethod = testMethodElem.Attribute("name").Value;
            string classname = GetClassName(testMethodElem);
            // codeBase supplies the test assembly path, which is used as the descriptor's DLL file
            // name.
            string assemblyPath = testMethodElem.Attribute("codeBase").Value;
            return new TestCaseDescriptor(assemblyPath, classname, testMethod);
        }

        private string GetTestId(XElement item)
        {
            return item.Attribute("testId").Value;
        }

        private XElement GetUnitTestElementByID(XElement root, string testId)
        {
            return root.Descendants().Where(elem => elem.Name.LocalName == "UnitTest" && elem.Attribute("id").Value == testId)
                .Single();
        }

        private string GetClassName(XElement item)
        {
            var classStr = item.Attribute("className").Value;
            // Keeps the text before the first comma; for example, "Ns.MyTests, MyTests,
            // Version=1.0" gives "Ns.MyTests", and a value without a comma is kept whole.
            return classStr.Split(',')[0];
        }

        private string GetStack(XElement item)
        {
            // NotRunnable results get an empty stack without any search for a StackTrace element.
            if (CantBeRun(item))
                return string.Empty;
            // A missing StackTrace gives empty text, while more than one makes SingleOrDefault
            // throw.
            var stack = item.Descendants().Where(elem => elem.Name.LocalName == "StackTrace").SingleOrDefault();
            return stack == null ? string.Empty : stack.Value;
        }

        private string GetMessage(XElement item)
        {
            // Unlike the stack, a Message element is required exactly once in every selected
            // result, NotRunnable ones included.
            var message = item.Descendants().Where(elem => elem.Name.LocalName == "Message").Single();
            return message.Value;
        }

        private IEnumerable<XElement> SelectAllTestCaseWithFailures(XDocument results)
        {
            var unittest = results.Descendants().Where(testcase => testcase.Name.LocalName == "UnitTestResult");
            // This is a deferred query, evaluated only when ParseFailures enumerates it.
            return unittest.Where(testCase => HasFailed(testCase));
        }

        private bool HasFailed(XElement testcase)
        {
            if (Failed(testcase) || CantBeRun(testcase) || Inconclusive(testcase))
                return true;
            return false;
        }

        private bool Failed(XElement testcase)
        {
            var outcome = testcase.Attribute("outcome").Value;
            // Timeout and Error outcomes count as failures alongside Failed.
            return outcome == "Failed" || outcome == "Timeout" || outcome == "Error";
        }

        private bool CantBeRun(XElement testcase)
        {
            return testcase.Attribute("outcome").Value == "NotRunnable";
        }

        private bool Inconclusive(XElement testcase)
        {
            return testcase.Attribute("outcome").Value == "Inconclusive";
        }

    }
}
