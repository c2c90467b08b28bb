/*
 * Exercises ExistingTestsManager as a stateful store of known test cases. Each UpdateExistingTests
 * call compares the given list with what the manager already holds and reports additions and
 * removals through two out parameters. The first call on a fresh manager treats everything as new,
 * and later calls diff against the earlier state. ToXml and FromXml carry that state through an
 * XElement of Test children. The FromXml test reads the loaded state back by updating with an
 * empty list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RapidTest.Addin.Descriptors;
using RapidTest.Addin.TestSelection;

namespace RapidTest.AddinTests
{
    [TestClass]
    public class ExistingTestsManagerTests
    {
        /// <summary>
        /// All four descriptors share one assembly; the first pair sits in TestClass1 and the
        /// second in TestClass2, so FIRST_TEST and THIRD_TEST share the method name Test1 and
        /// differ only by class.
        /// </summary>
        private readonly TestCaseDescriptor FIRST_TEST = new TestCaseDescriptor("Tests.dll", "DummyTests1.TestClass1", "Test1");

        private readonly TestCaseDescriptor SECOND_TEST = new TestCaseDescriptor("Tests.dll", "DummyTests1.TestClass1", "Test2");

        private readonly TestCaseDescriptor THIRD_TEST = new TestCaseDescriptor("Tests.dll", "DummyTests1.TestClass2", "Test1");

        private readonly TestCaseDescriptor FOURTH_TEST = new TestCaseDescriptor("Tests.dll", "DummyTests1.TestClass2", "Test2");

        #region UpdateExistingTests

        // Test 1: FirstTime (before loading recent tests file) - new contains all tests
        [TestMethod]
        public void UpdateExistingTests_FirstTime_AllTestsAreNew()
        {
            var testsManager = new ExistingTestsManager();

            var tests = new List<TestCaseDescriptor> { FIRST_TEST };
            IEnumerable<TestCaseDescriptor> newTests;
            IEnumerable<TestCaseDescriptor> removedTests;
            // A fresh manager holds nothing, so the one-item list comes back whole as new tests.
            testsManager.UpdateExistingTests(tests, out newTests, out removedTests);

            CollectionAssert.AreEquivalent(newTests as ICollection, tests as ICollection);
        }

        // Test 2: FirstTime (before loading recent tests file) - no removed tests
        [TestMethod]
        public void UpdateExistingTests_FirstTime_NoRemovedTests()
        {
            var testsManager = new ExistingTestsManager();

            var tests = new List<TestCaseDescriptor> { FIRST_TEST };
            IEnumerable<TestCaseDescriptor> newTests;
            IEnumerable<TestCaseDescriptor> removedTests;
            testsManager.UpdateExistingTests(tests, out newTests, out removedTests);

            // Calling Count() on the out value requires the manager to hand back an empty
            // sequence, not null, when nothing was removed.
            Assert.AreEqual(0, removedTests.Count());
        }

        // Test 3: Update once with new tests - new contains the new tests
        [TestMethod]
        public void UpdateExistingTests_OneNewTest_NewTestsContainThatTest()
        {
            var testsManager = new ExistingTestsManager();
            var tests = new List<TestCaseDescriptor> { FIRST_TEST };
            IEnumerable<TestCaseDescriptor> newTests;
            IEnumerable<TestCaseDescriptor> removedTests;
            // This first call only seeds the manager with FIRST_TEST; its outputs are overwritten
            // by the second call.
            testsManager.UpdateExistingTests(tests, out newTests, out removedTests);

            tests = new List<TestCaseDescriptor> { FIRST_TEST, SECOND_TEST };
            testsManager.UpdateExistingTests(tests, out newTests, out removedTests);

            // Given {FIRST, SECOND} against stored {FIRST}, only SECOND_TEST is unknown, so it is
            // the single new test.
            CollectionAssert.AreEquivalent(newTests as ICollection, new List<TestCaseDescriptor> { SECOND_TEST });
        }

        // Test 4: Update once with new tests - removed does not contain any tests
        [TestMethod]
        public void UpdateExistingTests_OneNewTest_NoRemovedTests()
        {
            var testsManager = new ExistingTestsManager();
            var tests = new List<TestCaseDescriptor> { FIRST_TEST };
            IEnumerable<TestCaseDescriptor> newTests;
            IEnumerable<TestCaseDescriptor> removedTests;
            testsManager.UpdateExistingTests(tests, out newTests, out removedTests);

            tests = new List<TestCaseDescriptor> { FIRST_TEST, SECOND_TEST };
            testsManager.UpdateExistingTests(tests, out newTests, out removedTests);

            // Growing the list drops nothing, so the removed sequence must be empty, not merely
            // free of FIRST_TEST.
            Assert.AreEqual(0, removedTests.Count());
        }

        // Test 5: Update once with removed tests - new does not contain any tests
        [TestMethod]
        public void UpdateExistingTests_OneRemovedTest_NoNewTests()
        {
            var testsManager = new ExistingTestsManager();
            var tests = new List<TestCaseDescriptor> { FIRST_TEST, SECOND_TEST };
            IEnumerable<TestCaseDescriptor> newTests;
            IEnumerable<TestCaseDescriptor> removedTests;
            testsManager.UpdateExistingTests(tests, out newTests, out removedTests);

            tests = new List<TestCaseDescriptor> { FIRST_TEST };
            // Shrinking from {FIRST, SECOND} to {FIRST} brings in nothing unknown, so newTests is
            // empty.
            testsManager.UpdateExistingTests(tests, out newTests, out removedTests);

            Assert.AreEqual(0, newTests.Count());
        }

        // Test 6: Update once with removed tests - removed contains that test
        [TestMethod]
        public void UpdateExistingTests_OneRemovedTest_RemovedTestsContainThatTest()
        {
            var testsManager = new ExistingTestsManager();
            var tests = new List<TestCaseDescriptor> { FIRST_TEST, SECOND_TEST };
            IEnumerable<TestCaseDescriptor> newTests;
            IEnumerable<TestCaseDescriptor> removedTests;
            testsManager.UpdateExistingTests(tests, out newTests, out removedTests);

            tests = new List<TestCaseDescriptor> { FIRST_TEST };
            testsManager.UpdateExistingTests(tests, out newTests, out removedTests);

            // SECOND_TEST was stored but is missing from the second list, so it alone is reported
            // removed.
            CollectionAssert.AreEquivalent(removedTests as ICollection, new List<TestCaseDescriptor> { SECOND_TEST });
        }

        // Test 7: Update once with removed tests and once with new tests - removed contains previous 'new test'
        [TestMethod]
        public void UpdateExistingTests_OneRemovedTestAndOneNewTest_RemovedTestsContainRemovedTest()
        {
            var testsManager = new ExistingTestsManager();
            var tests = new List<TestCaseDescriptor> { FIRST_TEST, SECOND_TEST, THIRD_TEST };
            IEnumerable<TestCaseDescriptor> newTests;
            IEnumerable<TestCaseDescriptor> removedTests;
            testsManager.UpdateExistingTests(tests, out newTests, out removedTests);

            // Traced: stored {FIRST, SECOND, THIRD}, given {FIRST, THIRD, FOURTH}. The shared
            // FIRST and THIRD fall in neither output, SECOND goes to removed and FOURTH to new.
            // This test and the next each check one half of that same diff.
            tests = new List<TestCaseDescriptor> { FIRST_TEST, THIRD_TEST, FOURTH_TEST };
            testsManager.UpdateExistingTests(tests, out newTests, out removedTests);

            CollectionAssert.AreEquivalent(removedTests as ICollection, new List<TestCaseDescriptor> { SECOND_TEST });
        }

        // Test 8: Update once with removed tests and once with new tests - new contains previous 'removed test'
        [TestMethod]
        public void UpdateExistingTests_OneRemovedTestAndOneNewTest_NewTestsContainNewTest()
        {
            var testsManager = new ExistingTestsManager();
            var tests = new List<TestCaseDescriptor> { FIRST_TEST, SECOND_TEST, THIRD_TEST };
            IEnumerable<TestCaseDescriptor> newTests;
            IEnumerable<TestCaseDescriptor> removedTests;
            testsManager.UpdateExistingTests(tests, out newTests, out removedTests);

            tests = new List<TestCaseDescriptor> { FIRST_TEST, THIRD_TEST, FOURTH_TEST };
            testsManager.UpdateExistingTests(tests, out newTests, out removedTests);

            // Only FOURTH_TEST should appear; THIRD_TEST, though in TestClass2 like FOURTH_TEST,
            // was already known from the first call.
            CollectionAssert.AreEquivalent(newTests as ICollection, new List<TestCaseDescriptor> { FOURTH_TEST });
        }
        #endregion
        #region ToXML

        // Test 1: No tests - element contains no test.
        [TestMethod]
        public void ToXML_NoTests_ElementContainsNoTests()
        {
            var testsManager = new ExistingTestsManager();
            // With no update ever made, the serialized state must hold no Test element.
            var xml = testsManager.ToXml();
            Assert.IsFalse(xml.ToString().Contains("<Test>"));
        }

        // Test 2: Several tests - element contains all tests
        [TestMethod]
        public void ToXML_WithTests_ElementContainsAllTests()
        {
            var testsManager = new ExistingTestsManager();
            IEnumerable<TestCaseDescriptor> newTests, removedTests;
            var tests = new List<TestCaseDescriptor> { FIRST_TEST, SECOND_TEST, THIRD_TEST };
            // The update comes first because ToXml writes the stored tests, and a fresh manager
            // stores none.
            testsManager.UpdateExistingTests(tests, out newTests, out removedTests);

            var xml = testsManager.ToXml();

            // Counts only direct children whose local name is Test, ignoring any namespace, so
            // three stored tests must yield three sibling elements.
            var numberOfTests = xml.Elements()
                .Where(test => test.Name.LocalName == "Test")
                .Count();
            Assert.AreEqual(3, numberOfTests);
        }
        #endregion
        #region FromXML

        // Test 1: Several tests - FromXML against ToXML
        [TestMethod]
        public void FromXML_WithTests_AllTestsAreLoaded()
        {
            // The input is built by hand from each descriptor's CreateTestElement, so FromXml is
            // checked against the descriptors' own element format without calling ToXml.
            var xml = new System.Xml.Linq.XElement("ExistingTests");
            xml.Add(FIRST_TEST.CreateTestElement());
            xml.Add(SECOND_TEST.CreateTestElement());
            xml.Add(THIRD_TEST.CreateTestElement());

            var testsManager = new ExistingTestsManager();
            testsManager.FromXml(xml);

            IEnumerable<TestCaseDescriptor> newTests, removedTests;
            // Updating with an empty list turns every loaded test into a removal, so the removed
            // count shows how many tests FromXml stored: three here.
            testsManager.UpdateExistingTests(new List<TestCaseDescriptor> { }, out newTests, out removedTests);
            Assert.AreEqual(3, removedTests.Count());
        }
        #endregion
    }
}
