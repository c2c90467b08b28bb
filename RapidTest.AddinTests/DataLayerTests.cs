/*
 * Unit tests for DataLayer that pin down how it maps production methods to the tests running
 * through them, how it keeps the last reported set of failing tests and the recorded code changes,
 * how it tracks which tests already exist, and how it survives a save and reload to XML. Each test
 * builds a fresh DataLayer with a null DTE2, optionally seeds it from the deployed
 * 1MethodDataLayer.xml, changes it through the IDataLayer calls and then queries it back. Most
 * assertions use CollectionAssert.AreEquivalent, so order is ignored but each element must appear
 * as many times as expected. The save tests write SomeFile.xml and reload it into a second
 * instance, so only what was written to disk can make them pass. Two tests arrange a Typemock fake
 * of ExistingTestsManager that reports FIRST_TEST as deleted and nothing as new.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RapidTest.Addin.Descriptors;
using System.Collections.Generic;
using RapidTest.Addin.TestSelection;
using TypeMock.ArrangeActAssert;
using System.Linq;
using System;
using RapidTest.Addin.CodeChanges;
using TestsWithSetUp;
using EnvDTE80;

namespace RapidTest.AddinTests
{
    /// <summary>
    /// DeploymentItem copies the TestData folder into the test run directory, which is how the bare
    /// file name "1MethodDataLayer.xml" resolves in LoadData; Isolated makes Typemock undo any
    /// fakes after each test so one test's arrangements cannot leak into the next.
    /// </summary>
    [TestClass]
    [DeploymentItem(@"RapidTest.AddinTests\TestSelectorTests\TestData")]
    [Isolated]
    public class DataLayerTests
    {
        /// <summary>
        /// FIRST_TEST and THIRD_TEST share the method name Test1 but sit in different classes, as
        /// do SECOND_TEST and FOURTH_TEST, so the assertions only hold if descriptors are told
        /// apart by class as well as by name.
        /// </summary>
        readonly TestCaseDescriptor FIRST_TEST = new TestCaseDescriptor("Tests.dll","DummyTests1.TestClass1","Test1");
        readonly TestCaseDescriptor SECOND_TEST = new TestCaseDescriptor("Tests.dll", "DummyTests1.TestClass1", "Test2");
        readonly TestCaseDescriptor THIRD_TEST = new TestCaseDescriptor("Tests.dll", "DummyTests1.TestClass2", "Test1");
        readonly TestCaseDescriptor FOURTH_TEST = new TestCaseDescriptor("Tests.dll", "DummyTests1.TestClass2", "Test2");
        /// <summary>
        /// Used as a method that has no entry in the loaded data, to check the lookup result when
        /// nothing matches.
        /// </summary>
        readonly MethodDescriptor UNKNOWN_METHOD = new MethodDescriptor("namesapce.SomeClass", "UnknownMethod");
        /// <summary>
        /// METHOD_ONE and METHOD_TWO share the name Method1 and differ only in class, so mapping
        /// one must not affect the other.
        /// </summary>
        readonly MethodDescriptor METHOD_ONE = new MethodDescriptor("Production.SomeClass", "Method1");
        readonly MethodDescriptor METHOD_TWO = new MethodDescriptor("Production.SomeClass2", "Method1");

        [TestMethod]
        [ExpectedException(typeof(ArgumentException))]
        public void LoadData_NotExisitingFile_ThrowsException()
        {
            // The cast tells the compiler which constructor overload the null argument is meant
            // for; every test in this class passes null here.
            IDataLayer target =new DataLayer((DTE2)null);
            
            // No assertion follows, because the ExpectedException attribute makes the test pass
            // only if this call throws ArgumentException for a file that does not exist.
            target.LoadData("NO_SUCH_FILE");
        }

        [TestMethod]
        public void GetTestsRunningThroughMethod_UnknownMethod_ReturnEmptyList()
        {
            IDataLayer target = new DataLayer((DTE2)null);
            target.LoadData("1MethodDataLayer.xml");
            

            // An unknown method yields a result with zero entries rather than an exception.
            IList<TestCaseDescriptor> testCases = target.GetTestsRunningThroughMethod(UNKNOWN_METHOD);

            
            Assert.AreEqual(0,testCases.Count());
        }

        [TestMethod]
        public void GetTestsRunningThroughMethod_1MethodXml_RetrievesAllMethosForThatTest()
        {
            IDataLayer target = new DataLayer((DTE2)null);
            target.LoadData("1MethodDataLayer.xml");

            // According to the expected list below, the data file maps METHOD_ONE to all four
            // tests across both test classes.
            IList<TestCaseDescriptor> testCases = target.GetTestsRunningThroughMethod(METHOD_ONE);

            List<TestCaseDescriptor> expectedDescriptors = new List<TestCaseDescriptor>() 
                          { FIRST_TEST,SECOND_TEST,THIRD_TEST,FOURTH_TEST};
            // CollectionAssert works on the non-generic ICollection, which is why the IList result
            // is cast before the comparison.
            CollectionAssert.AreEquivalent(testCases as System.Collections.ICollection, expectedDescriptors);
        }

        [TestMethod]
        public void GetTestsRunningThroughMethod_GivenMethodList_ReturnTestForAllClasses()
        {
            // Nothing is loaded here, so the mapping is built purely in memory from the two
            // updates below.
            IDataLayer target = new DataLayer((DTE2)null);
            List<MethodDescriptor> method1 = new List<MethodDescriptor>(){METHOD_ONE};
            List<MethodDescriptor> method2 = new List<MethodDescriptor>() { METHOD_TWO };
            target.UpdateTestMapping(FIRST_TEST,method1);
            target.UpdateTestMapping(SECOND_TEST, method2);

            List<MethodDescriptor> methodsToCheck = new List<MethodDescriptor>(){METHOD_ONE,METHOD_TWO};
            // The list overload returns the union of the tests for each method given: FIRST_TEST
            // through METHOD_ONE plus SECOND_TEST through METHOD_TWO gives both tests.
            IList<TestCaseDescriptor> testCases = target.GetTestsRunningThroughMethod(methodsToCheck);

            List<TestCaseDescriptor> expectedDescriptors = new List<TestCaseDescriptor>() 
                          { FIRST_TEST,SECOND_TEST};
            CollectionAssert.AreEquivalent(testCases as System.Collections.ICollection, expectedDescriptors);
        }

        [TestMethod]
        public void UpdateData_GivenNewTestGoingThroughNewMethod_CreateNewMethodAndAddTestToIt()
        {
            IDataLayer target = new DataLayer((DTE2)null);
            target.LoadData("1MethodDataLayer.xml");
            TestCaseDescriptor newTest = new TestCaseDescriptor("Tests.dll", "DummyTests1.TestClass2", "newTest");

            List<MethodDescriptor> methods = new List<MethodDescriptor>() { METHOD_TWO };
            // METHOD_TWO has no entry in the loaded file, so after this update newTest is the only
            // test running through it.
            target.UpdateTestMapping(newTest, methods);

            IList<TestCaseDescriptor> actualTests = target.GetTestsRunningThroughMethod(METHOD_TWO);
            List<TestCaseDescriptor> expectedTests = new List<TestCaseDescriptor>() { newTest };
            CollectionAssert.AreEquivalent(actualTests as System.Collections.ICollection, expectedTests);
        }

        [TestMethod]
        public void UpdateData_GivenNewTestGoingThroughExistingMethod_AddTestToTheMethod()
        {
            IDataLayer target = new DataLayer((DTE2)null);
            target.LoadData("1MethodDataLayer.xml");
            TestCaseDescriptor newTest = new TestCaseDescriptor("Tests.dll", "DummyTests1.TestClass2", "newTest");

            List<MethodDescriptor> methods = new List<MethodDescriptor>() { METHOD_ONE };
            // Adding a test to a method that already has tests keeps the four tests loaded from
            // the file and adds newTest, five in all.
            target.UpdateTestMapping(newTest, methods);

            IList<TestCaseDescriptor> actualTests = target.GetTestsRunningThroughMethod(METHOD_ONE);
            List<TestCaseDescriptor> expectedTests = new List<TestCaseDescriptor>() 
                          { newTest,FIRST_TEST,SECOND_TEST,THIRD_TEST,FOURTH_TEST};
            CollectionAssert.AreEquivalent(actualTests as System.Collections.ICollection, expectedTests);
        }

        [TestMethod]
        public void UpdateData_GivenExistingTestGoingThroughExistingMethod_TestOnlyAppearsOnce()
        {
            IDataLayer target = new DataLayer((DTE2)null);
            List<MethodDescriptor> methods = new List<MethodDescriptor>() { METHOD_ONE };
            target.UpdateTestMapping(FIRST_TEST, methods);
            // Repeating the same mapping must not duplicate the entry: the expected result holds
            // FIRST_TEST exactly once.
            target.UpdateTestMapping(FIRST_TEST, methods);

            IList<TestCaseDescriptor> actualTests = target.GetTestsRunningThroughMethod(METHOD_ONE);

            List<TestCaseDescriptor> expectedTests = new List<TestCaseDescriptor>() { FIRST_TEST };
            CollectionAssert.AreEquivalent(actualTests as System.Collections.ICollection, expectedTests);
        }

        [TestMethod]
        public void UpdateData_GivenExistingTestWhichNoLongerGoesThorughMethod_TestIsRemovedFromThatMethod()
        {
            IDataLayer target = new DataLayer((DTE2)null);
            target.LoadData("1MethodDataLayer.xml");

            List<MethodDescriptor> methods = new List<MethodDescriptor>() { METHOD_TWO };
            // An update replaces a test's whole mapping rather than adding to it: SECOND_TEST is
            // now said to run only through METHOD_TWO, so it must disappear from METHOD_ONE,
            // leaving three of the four loaded tests.
            target.UpdateTestMapping(SECOND_TEST, methods);

            IList<TestCaseDescriptor> actualTests = target.GetTestsRunningThroughMethod(METHOD_ONE);
            List<TestCaseDescriptor> expectedTests = new List<TestCaseDescriptor>() { FIRST_TEST, THIRD_TEST, FOURTH_TEST };
            CollectionAssert.AreEquivalent(actualTests as System.Collections.ICollection, expectedTests);
        }

        [TestMethod]
        public void UpdateFailure_GivenFailures_StoreTheFailures()
        {
            var allFailures = new List<TestCaseDescriptor>() { FIRST_TEST, SECOND_TEST };
            IDataLayer target = new DataLayer((DTE2)null);
            
            // Failures are stored as given and read back unchanged through GetFailingTests.
            target.UpdateFailures(allFailures);
            IEnumerable<TestCaseDescriptor> result = target.GetFailingTests();

            CollectionAssert.AreEquivalent(result as System.Collections.ICollection, allFailures);
        }

        [TestMethod]
        public void UpdateFailure_GivenNewFailures_StoreOnlyNewFailures()
        {
            var firstFailures = new List<TestCaseDescriptor>() { FIRST_TEST, SECOND_TEST };
            var secondFailures = new List<TestCaseDescriptor>() { THIRD_TEST, FOURTH_TEST };


            IDataLayer target = new DataLayer((DTE2)null);
            target.UpdateFailures(firstFailures);
            // The second call replaces the stored failures instead of adding to them, so only
            // THIRD_TEST and FOURTH_TEST remain.
            target.UpdateFailures(secondFailures);
            IEnumerable<TestCaseDescriptor> result = target.GetFailingTests();

            CollectionAssert.AreEquivalent(result as System.Collections.ICollection, secondFailures);
        }

        [TestMethod]
        public void UpdateFailures_PassEmptyCollection_FailuresEqualsZero()
        {
            IDataLayer target = new DataLayer((DTE2)null);

            // An empty input leaves zero stored failures rather than a null or missing collection.
            target.UpdateFailures(Enumerable.Empty<TestCaseDescriptor>());

            Assert.AreEqual(0, target.GetFailingTests().Count());
        }

        [TestMethod]
        public void UpdateFailures_PassTwoFailingTests_FailuresTestEqualsTwo()
        {
            IDataLayer target = new DataLayer((DTE2)null);
            TestCaseDescriptor test = new TestCaseDescriptor(string.Empty, string.Empty, string.Empty);

            // The same instance passed twice is counted twice, so failures are kept as a list, not
            // reduced to distinct entries.
            target.UpdateFailures(new TestCaseDescriptor[] { test, test });

            Assert.AreEqual(2, target.GetFailingTests().Count());
        }

        [TestMethod]
        public void UpdateFailures_PassTwoFailingTests_SameTestsReturnedFromGetFailingTests()
        {
            IDataLayer target = new DataLayer((DTE2)null);
            var test1 = new TestCaseDescriptor("file1", "class1", "method1");
            // test2 has the same values as test1 but is a separate instance; both must come back,
            // which matches the duplicate-keeping behaviour above.
            var test2 = new TestCaseDescriptor("file1", "class1", "method1");
            var tests = new TestCaseDescriptor[] { test1, test2 };

            target.UpdateFailures(tests);

            CollectionAssert.AreEquivalent(tests, target.GetFailingTests().ToList());
        }

        [TestMethod]
        public void SaveData_ValidData_DataIsStoredToFile()
        {
            IDataLayer target = new DataLayer((DTE2)null);

            target.LoadData("1MethodDataLayer.xml");
            // Round trip: data loaded from the deployed file is written to SomeFile.xml, and a
            // second instance reading that file must see the same four tests for METHOD_ONE.
            target.Save("SomeFile.xml");

            IDataLayer actual = new DataLayer((DTE2)null);
            actual.LoadData("SomeFile.xml");
            IList<TestCaseDescriptor> testCases = actual.GetTestsRunningThroughMethod(METHOD_ONE);

            List<TestCaseDescriptor> expectedDescriptors = new List<TestCaseDescriptor>() 
                          { FIRST_TEST,SECOND_TEST,THIRD_TEST,FOURTH_TEST};
            CollectionAssert.AreEquivalent(testCases as System.Collections.ICollection, expectedDescriptors);
        }

        [TestMethod]
        public void SaveData_WithFailures_FailedTestsAreStoredOnDisk()
        {
            IDataLayer target = new DataLayer((DTE2)null);
            var allFailures = new List<TestCaseDescriptor>() { FIRST_TEST, SECOND_TEST };
            target.UpdateFailures(allFailures);

            // Only failures are set before saving, so the reloaded instance can only report them
            // if the failure list itself is written to the file.
            target.Save("SomeFile.xml");

            IDataLayer testTarget = new DataLayer((DTE2)null);
            testTarget.LoadData("SomeFile.xml");
            IEnumerable<TestCaseDescriptor> result = testTarget.GetFailingTests();
            CollectionAssert.AreEquivalent(result as System.Collections.ICollection, allFailures);
        }

        [TestMethod]
        public void SaveData_WithChangesInTests_ChangesAreStoredToDisk()
        {
            IDataLayer target = new DataLayer((DTE2)null);
            // The reloaded change is compared with a newly built TestChange, so the assertion
            // relies on code changes comparing equal by their descriptor rather than by reference.
            target.AddCodeChange(new TestChange(FIRST_TEST));

            target.Save("SomeFile.xml");

            IDataLayer testTarget = new DataLayer((DTE2)null);
            testTarget.LoadData("SomeFile.xml");
            IEnumerable<ICodeChange>  result = testTarget.GetChanges();
            CollectionAssert.AreEquivalent(result as System.Collections.ICollection, new List<ICodeChange> { new TestChange(FIRST_TEST) });
        }

        [TestMethod]
        public void SaveData_WithChangesInMethod_ChangesAreStoredToDisk()
        {
            IDataLayer target = new DataLayer((DTE2)null);
            // Same round trip as the previous test, for a MethodChange holding METHOD_ONE.
            target.AddCodeChange(new MethodChange(METHOD_ONE));

            target.Save("SomeFile.xml");

            IDataLayer testTarget = new DataLayer((DTE2)null);
            testTarget.LoadData("SomeFile.xml");
            IEnumerable<ICodeChange> result = testTarget.GetChanges();
            CollectionAssert.AreEquivalent(result as System.Collections.ICollection, new List<ICodeChange> { new MethodChange(METHOD_ONE) });
        }

        [TestMethod]
        public void SaveData_Always_ExistingTestsStoredToDisk()
        {
            IDataLayer target = new DataLayer((DTE2)null);
            List<TestCaseDescriptor> allTests = new List<TestCaseDescriptor>() { FIRST_TEST, SECOND_TEST, THIRD_TEST };
            IEnumerable<TestCaseDescriptor> dummy;
            // Both out arguments share one variable because their values are not needed here; this
            // first call records the three tests as existing.
            target.UpdateExistingTests(allTests,out dummy,out dummy);

            target.Save("SomeFile.xml");

            IDataLayer testTarget = new DataLayer((DTE2)null);
            testTarget.LoadData("SomeFile.xml");
            IEnumerable<TestCaseDescriptor> newTests;
            // After reloading, reporting the same three tests again yields zero new tests, which
            // shows the existing-test list was saved and restored.
            testTarget.UpdateExistingTests(allTests, out newTests, out dummy);
            Assert.AreEqual(0,newTests.Count());
        }

        [TestMethod]
        public void UpdateExistingTestsAndGetNewTests_Always_RemoveDeletedTestsFromMethodMapping()
        {
            // Arranges the fake manager that reports FIRST_TEST as deleted and no new tests.
            FakeManagerToReturnOneDeletedTestAndNoNewTests();
            FakeManagerToReturnOneDeletedTestAndNoNewTests();
            DataLayer target = new DataLayer((DTE2)null);
            target.LoadData("1MethodDataLayer.xml");

            IEnumerable<TestCaseDescriptor> allTests = new List<TestCaseDescriptor>();
            IEnumerable<TestCaseDescriptor> newTests, removedTests;
            // An empty allTests list is passed, yet the expected result below drops only
            // FIRST_TEST from METHOD_ONE and keeps the other three, which is exactly the deletion
            // the fake manager arranges.
            target.UpdateExistingTests(allTests, out newTests, out removedTests);

            IList<TestCaseDescriptor> actualTestsForMethod = target.GetTestsRunningThroughMethod(METHOD_ONE);
            List<TestCaseDescriptor> expectedTests = new List<TestCaseDescriptor>() { SECOND_TEST, THIRD_TEST, FOURTH_TEST };
            CollectionAssert.AreEquivalent(actualTestsForMethod as System.Collections.ICollection, expectedTests);
        }

        [TestMethod]
        public void UpdateExistingTestsAndGetNewTests_Always_RemoveDeletedTestsFromFailingTests()
        {
            FakeManagerToReturnOneDeletedTestAndNoNewTests();
            DataLayer target = new DataLayer((DTE2)null);
            // Two failures are stored first so the test can check that only the test reported as
            // deleted is pruned from them.
            target.UpdateFailures(new List<TestCaseDescriptor> { FIRST_TEST, SECOND_TEST });
               
            IEnumerable<TestCaseDescriptor> allTests = new List<TestCaseDescriptor>();
            IEnumerable<TestCaseDescriptor> newTests, removedTests;
            target.UpdateExistingTests(allTests, out newTests, out removedTests);

            IEnumerable<TestCaseDescriptor> actualTestsForMethod = target.GetFailingTests();
            List<TestCaseDescriptor> expectedTests = new List<TestCaseDescriptor>() { SECOND_TEST };
            // FIRST_TEST, the test reported as deleted, is gone from the failing tests and
            // SECOND_TEST remains.
            CollectionAssert.AreEquivalent(actualTestsForMethod as System.Collections.ICollection, expectedTests);
        }


        [TestMethod]
        public void Reset_Always_ClearsAllMappingData()
        {
            TestCaseDescriptor newTest = new TestCaseDescriptor("Tests.dll", "DummyTests1.TestClass2", "newTest");
            List<MethodDescriptor> methods = new List<MethodDescriptor>() { METHOD_TWO };
            IDataLayer target = new DataLayer((DTE2)null);
            target.UpdateTestMapping(newTest, methods);

            // Reset drops the in-memory mapping, so the method mapped just before now has no
            // tests.
            target.Reset();
            IList<TestCaseDescriptor> actualTests = target.GetTestsRunningThroughMethod(METHOD_TWO);

            Assert.AreEqual(0, actualTests.Count);
        }

        [TestMethod]
        public void Reset_Always_ClearsExistingTests()
        {
            DataLayer target = new DataLayer((DTE2)null);
            IEnumerable<TestCaseDescriptor> dummy, dummy2;
            IEnumerable<TestCaseDescriptor> duplicateAllTests = new List<TestCaseDescriptor>() { FIRST_TEST, SECOND_TEST};
            // The first call records both tests as existing, so without the Reset below the second
            // call would report no new tests.
            target.UpdateExistingTests(duplicateAllTests, out dummy, out dummy2);

            target.Reset();
            
            IEnumerable<TestCaseDescriptor> existingTests;
            // The second out argument carries the new tests; after Reset both tests count as new
            // again, giving 2.
            target.UpdateExistingTests(duplicateAllTests, out existingTests ,out dummy2);

            Assert.AreEqual(2, existingTests.Count());
        }

        private void FakeManagerToReturnOneDeletedTestAndNoNewTests()
        {
            // Isolate.Fake.Instance builds a Typemock fake of ExistingTestsManager whose calls can
            // then be redirected with WhenCalled.
            ExistingTestsManager fakeManager = Isolate.Fake.Instance<ExistingTestsManager>();
            IEnumerable<TestCaseDescriptor> dummy, removedTests, newTests;

            fakeManager.UpdateExistingTests(null, out dummy, out dummy);
            removedTests = new List<TestCaseDescriptor> { FIRST_TEST };
            newTests = new List<TestCaseDescriptor>();
            // DoInstead replaces the body of the matched call; c.Parameters holds the call's
            // arguments by position, so assigning index 2 sets the third argument, the
            // removed-tests out value, to a list holding only FIRST_TEST.
            Isolate.WhenCalled(() => fakeManager.UpdateExistingTests(null, out dummy, out dummy)).DoInstead
                (c => c.Parameters[2] = removedTests);
            // Index 1 is the second argument, the new-tests out value, which is set to an empty
            // list so no test is reported as new.
            Isolate.WhenCalled(() => fakeManager.UpdateExistingTests(null, out dummy, out dummy)).DoInstead
                (c => c.Parameters[1] = newTests);

        }
    }
}
