/*
 * Keeps the add-in's test selection data in memory and persists it to a single XML file. The
 * central structure maps each method to the tests that run through it: UpdateTestMapping rewrites
 * one test's entries, and the two GetTestsRunningThroughMethod overloads read them back. Alongside
 * it sit the list of failing tests, a ChangesRepository of recorded code changes and an
 * ExistingTestsManager of known tests. Save writes all four under a RapidTest root, and LoadData
 * calls Reset first and then rebuilds each part from its element. UpdateExistingTests lets the
 * tests manager work out added and removed tests, then purges the removed ones from the failures
 * and the mapping.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EnvDTE80;
using RapidTest.Addin.CodeChanges;
using RapidTest.Addin.Descriptors;
using log4net;

namespace RapidTest.Addin.TestSelection
{
    internal class DataLayer : IDataLayer
    {
        /// <summary>
        /// This field is replaced as a whole rather than edited; UpdateFailures stores the caller's
        /// sequence itself.
        /// </summary>
        private IEnumerable<TestCaseDescriptor> _FailingTests;
        /// <summary>
        /// Maps a method to the tests that run through it; one test can appear under many methods.
        /// </summary>
        private IDictionary<MethodDescriptor, ICollection<TestCaseDescriptor>> _MethodsToTests;

        private ChangesRepository _Changes;
        private ExistingTestsManager _CurrentTests;

        private static ILog _log = LogManager.GetLogger(typeof(TestSelector));

        public DataLayer(DTE2 dte)
        {
            _MethodsToTests = new Dictionary<MethodDescriptor, ICollection<TestCaseDescriptor>>();
            _FailingTests = new List<TestCaseDescriptor>();

            _CurrentTests = new ExistingTestsManager();
            _Changes = new ChangesRepository(dte);
        }

        #region IDataLayer Members

        /// <summary>
        /// Scans every entry, comparing keys with Equals, and returns a new list copied from the
        /// match, or an empty list when the method has no entry, so callers never get null or the
        /// stored collection.
        /// </summary>
        public IList<TestCaseDescriptor> GetTestsRunningThroughMethod(MethodDescriptor method)
        {
            var tests = _MethodsToTests
                .Where(x => x.Key.Equals(method))
                .Select(x => x.Value)
                .SingleOrDefault();

            return tests != null ? tests.ToList() : new HashSet<TestCaseDescriptor>().ToList();
        }

        /// <summary>
        /// Concatenates the tests of each listed method that has an entry, so a test mapped to two
        /// listed methods appears twice; methods with no entry add nothing, and an empty input list
        /// yields an empty result.
        /// </summary>
        public IList<TestCaseDescriptor> GetTestsRunningThroughMethod(IList<MethodDescriptor> methodsList)
        {
            var list = new List<TestCaseDescriptor>();

            var validTests = _MethodsToTests
                .Where(x => methodsList.Contains(x.Key))
                .Select(x => x.Value);

            foreach (var tests in validTests)
            {
                list.AddRange(tests);
            }
            return list;
        }

        public IEnumerable<TestCaseDescriptor> GetFailingTests()
        {
            return _FailingTests;
        }

        public IEnumerable<ICodeChange> GetChanges()
        {
            return _Changes.GetChanges();
        }

        /// <summary>
        /// Removes the test from every method's collection, then adds it under each given method,
        /// creating a HashSet for any method not yet seen. Example: test T mapped to A and B and
        /// then updated with B and C ends up under B and C, while A keeps an empty set and stays in
        /// the dictionary.
        /// </summary>
        public void UpdateTestMapping(TestCaseDescriptor test, IEnumerable<MethodDescriptor> methods)
        {
            ClearTest(test);
            foreach (var method in methods)
            {
                ICollection<TestCaseDescriptor> value;
                bool methodExists = _MethodsToTests.TryGetValue(method, out value);
                if (!methodExists)
                {
                    value = new HashSet<TestCaseDescriptor>();
                    _MethodsToTests[method] = value;
                }
                value.Add(test);
            }
        }

        public void UpdateFailures(IEnumerable<TestCaseDescriptor> newFailedTestCases)
        {
            // Stores the given sequence itself, without copying it.
            _FailingTests = newFailedTestCases;
        }

        public void AddCodeChange(ICodeChange change)
        {
            _Changes.AddCodeChange(change);
        }

        public void ClearChanges()
        {
            _Changes.Clear();
        }

        /// <summary>
        /// Empties the changes and installs a fresh mapping, tests manager and failure list;
        /// LoadData depends on this so that no earlier data survives a load.
        /// </summary>
        public void Reset()
        {
            ClearChanges();
            _MethodsToTests = new Dictionary<MethodDescriptor, ICollection<TestCaseDescriptor>>();
            _CurrentTests = new ExistingTestsManager();
            _FailingTests = new List<TestCaseDescriptor>();
        }

        [SuppressMessage("Microsoft.Security", "CA2136:TransparencyAnnotationsShouldNotConflictWithAutoDocumentationRequirements", Justification = "Out of addin's scope")]
        public void Save(string fileName)
        {
            // Writes a RapidTest root holding one Method element per mapped method, with Class and
            // Method attributes and its tests as children, then FailingTests, then whatever the
            // changes repository and the tests manager add. Methods with empty test sets are still
            // written.
            XDocument doc = new XDocument();
            var root = new XElement("RapidTest");
            doc.Add(root);

            foreach (var mapping in _MethodsToTests)
            {
                var methodElement = new XElement("Method");
                methodElement.SetAttributeValue("Class", mapping.Key.ClassName);
                methodElement.SetAttributeValue("Method", mapping.Key.MethodName);

                foreach (var test in mapping.Value)
                {
                    var testElement = test.CreateTestElement();
                    methodElement.Add(testElement);
                }
                root.Add(methodElement);
            }
            AddFailingTests(root);
            _Changes.AddChanges(root);
            root.Add(_CurrentTests.ToXml());

            doc.Save(fileName);
        }

        /// <summary>
        /// All state is cleared before the file is checked, so a missing file leaves the layer
        /// empty and throws ArgumentException.
        /// </summary>
        public void LoadData(string fileName)
        {
            Reset();
            _log.Info("Trying to load Previous Data from: " + Path.GetFullPath(fileName));

            if (!File.Exists(fileName))
            {
                _log.Info("No Previous Data Found");

                throw new ArgumentException("Result file was not found");
            }

            XDocument doc = XDocument.Load(fileName);
            // Descendants finds Method elements at any depth under the document.
            var results = doc.Descendants("Method");
            ParseData(results);

            // The FailingTests, CodeChanges and ExistingTests sections are each optional; a
            // missing section keeps the empty state left by Reset.
            var failures = doc.Element("RapidTest").Element("FailingTests");
            if (failures != null)
                ParseFailingTests(failures);

            var changes = doc.Element("RapidTest").Element("CodeChanges");
            if (changes != null)
                _Changes.ParseChanges(changes);

            var current = doc.Element("RapidTest").Element("ExistingTests");
            if (current != null)
                _CurrentTests.FromXml(current);

            _log.Info("Finished loading Data");
        }

        /// <summary>
        /// Collects the Test elements found at any depth under the element into a new list.
        /// </summary>
        private void ParseFailingTests(XElement element)
        {
            var tests = element.Descendants("Test")
                                .Select(test => TestCaseDescriptor.CreatDescriptorFromElement(test));

            _FailingTests = tests.ToList();
        }

        private void AddFailingTests(XElement root)
        {
            var element = new XElement("FailingTests");
            foreach (var test in _FailingTests)
            {
                var testElement = test.CreateTestElement();
                element.Add(testElement);
            }
            root.Add(element);
        }

        /// <summary>
        /// Each Method element becomes one entry keyed by its class and method names; when the same
        /// pair appears more than once, the last one wins.
        /// </summary>
        private void ParseData(IEnumerable<XElement> results)
        {
            _MethodsToTests = new Dictionary<MethodDescriptor, ICollection<TestCaseDescriptor>>();

            foreach (var result in results)
            {
                var className = result.Attribute("Class").Value;
                var method = result.Attribute("Method").Value;
                var descriptor = new MethodDescriptor(className, method);

                var tests = result.Descendants("Test")
                                .Select(test => TestCaseDescriptor.CreatDescriptorFromElement(test))
                                .ToList();

                _MethodsToTests[descriptor] = tests;
            }
        }

        /// <summary>
        /// Removes the test from every method's collection; entries left empty stay in the
        /// dictionary.
        /// </summary>
        private void ClearTest(TestCaseDescriptor test)
        {
            foreach (var methodTestSet in _MethodsToTests.Values)
            {
                methodTestSet.Remove(test);
            }
        }

        /// <summary>
        /// The tests manager works out which tests were added and which were removed compared with
        /// what it held; the removed tests are then dropped from the failures and the mapping, so
        /// they are not selected again.
        /// </summary>
        public void UpdateExistingTests(IEnumerable<TestCaseDescriptor> newExistingTests, out IEnumerable<TestCaseDescriptor> newTests, out IEnumerable<TestCaseDescriptor> removedTests)
        {
            _CurrentTests.UpdateExistingTests(newExistingTests, out newTests, out removedTests);
            RemoveDeletedTests(removedTests);
        }

        private void RemoveDeletedTests(IEnumerable<TestCaseDescriptor> deletedTests)
        {
            RemoveDeletedTestsFromFailingList(deletedTests);
            RemoveDeletedTestsFromTestMapping(deletedTests);
        }

        private void RemoveDeletedTestsFromTestMapping(IEnumerable<TestCaseDescriptor> deletedTests)
        {
            foreach (var methodSet in _MethodsToTests.Values)
            {
                foreach (var test in deletedTests)
                {
                    methodSet.Remove(test);
                }
            }
        }

        private void RemoveDeletedTestsFromFailingList(IEnumerable<TestCaseDescriptor> deletedTests)
        {
            // An empty set of deleted tests returns early and leaves the current failure sequence
            // unchanged.
            if (deletedTests.Count() == 0)
                return;

            // A new list is built instead of editing _FailingTests in place, because that field
            // may hold the caller's sequence from UpdateFailures.
            var updatedFailingList = new List<TestCaseDescriptor>();
            foreach (var test in _FailingTests)
            {
                if (!deletedTests.Contains(test))
                    updatedFailingList.Add(test);
            }
            _FailingTests = updatedFailingList;
        }

        #endregion
    }
}
