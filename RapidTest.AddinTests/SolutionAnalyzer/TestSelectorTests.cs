/*
 * Tests DataLayer, which records code changes, failing tests and test-to-method mappings, and can
 * save and reload them. Setup builds four test descriptors and fakes SolutionParser and
 * ProfilerParser. It also creates a DataLayer fake that runs the real members and constructor with
 * a null DTE2, swapped in for the next DataLayer construction. Most tests call the real DataLayer
 * logic directly through that fake, while a few override single methods with WhenCalled to
 * simulate stale configuration.
 */
using System;
using System.Collections.Generic;
using RapidTest.AddinTests.SolutionAnalyzer;
using RapidTest.Addin.CodeChanges;
using RapidTest.Addin.Descriptors;
using RapidTest.Addin.TestSelection;
using RapidTest.Addin.Configuration;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TypeMock.ArrangeActAssert;
using EnvDTE80;
using System.Linq;

namespace RapidTest.AddinTests.SolutionAnalyzer
{
    [TestClass]
    [Isolated]
    [DeploymentItem(@"Debug\RapidTest.Addin.dll.config")]
    public class TestSelectorTests
    {
        private SolutionParser _FakeSolutionParser;
        private RapidTestConfiguration _FakeConfig;
        private DataLayer _FakeDataLayer;
        private ProfilerParser _FakeProfilerParser;
        /// <summary>
        /// Rebuilt in Setup before each test. GetChanges_StaleConfig_ReturnsEmptyList also passes
        /// it as an out target, which may replace it.
        /// </summary>
        private IEnumerable<TestCaseDescriptor> _ListWithFourTests;

        #region Tests for DataLayer.GetAffectedTests

        #region Setup
        /// <summary>
        /// Expands %AppData% to the user's application data folder and appends a RapidTest
        /// subfolder; the path ends with a backslash.
        /// </summary>
        static readonly string WORKING_DIR = Environment.ExpandEnvironmentVariables(@"%AppData%\RapidTest\");

        /// <summary>
        /// The four descriptors span two classes with two tests each, so the same method name
        /// appears in two different classes.
        /// </summary>
        private readonly TestCaseDescriptor FIRST_TEST = new TestCaseDescriptor(@"Tests.dll", @"DummyTests1.TestClass1", @"Test1");
        private readonly TestCaseDescriptor SECOND_TEST = new TestCaseDescriptor(@"Tests.dll", @"DummyTests1.TestClass1", @"Test2");
        private readonly TestCaseDescriptor THIRD_TEST = new TestCaseDescriptor(@"Tests.dll", @"DummyTests1.TestClass2", @"Test1");
        private readonly TestCaseDescriptor FOURTH_TEST = new TestCaseDescriptor(@"Tests.dll", @"DummyTests1.TestClass2", @"Test2");
        /// <summary>
        /// Not readonly because stale-config tests pass it as an out argument, and C# forbids that
        /// for readonly fields outside a constructor.
        /// </summary>
        private IEnumerable<TestCaseDescriptor> _EmptyTestList = new List<TestCaseDescriptor>();

        [TestInitialize]
        public void Setup()
        {
            _ListWithFourTests = new List<TestCaseDescriptor> { FIRST_TEST, SECOND_TEST, THIRD_TEST, FOURTH_TEST };

            _FakeSolutionParser = Isolate.Fake.Instance<SolutionParser>();
            Isolate.Swap.NextInstance<SolutionParser>().With(_FakeSolutionParser);

            // Members.CallOriginal keeps DataLayer's real behaviour, and ConstructorWillBe.Called
            // runs its constructor with a null DTE2. The tests therefore exercise genuine state
            // handling, while individual calls can still be overridden with WhenCalled.
            _FakeDataLayer = Isolate.Fake.Instance<DataLayer>(Members.CallOriginal, ConstructorWillBe.Called, (DTE2)null);
            Isolate.Swap.NextInstance<DataLayer>().With(_FakeDataLayer);

            _FakeProfilerParser = Isolate.Fake.Instance<ProfilerParser>();
            Isolate.Swap.NextInstance<ProfilerParser>().With(_FakeProfilerParser);
        }

        #endregion

        [TestMethod]
        public void GetAffectedTest_MethodChange_AffectedTestsTypeMapLookup()
        {
            var fakeChange = new MethodChange();
            // Any GetAffectedTests call on this change returns SECOND_TEST, but the assertion only
            // checks that GetChanges returns the change that was added.
            Isolate.WhenCalled(() => fakeChange.GetAffectedTests(null, null)).WillReturn(new List<TestCaseDescriptor> { SECOND_TEST });
            _FakeDataLayer.AddCodeChange(fakeChange);

            var actual = _FakeDataLayer.GetChanges();

            // Equivalence ignores order, and the result must hold exactly the one change that was
            // added.
            CollectionAssert.AreEquivalent(actual.ToList(), new List<ICodeChange> { fakeChange });
        }

        #endregion

        #region Tests for DataLayer.GetChanges

        [TestMethod]
        public void GetChanges_EmptyDataLayer_ReturnsEmptyList()
        {
            var expected = new List<ICodeChange>();

            var actual = _FakeDataLayer.GetChanges();

            CollectionAssert.AreEquivalent(expected, actual.ToList());
        }

        [TestMethod]
        public void GetChanges_StaleConfig_ReturnsEmptyList()
        {
            _FakeDataLayer.UpdateTestMapping(FIRST_TEST, new List<MethodDescriptor>());
            var expected = new List<TestCaseDescriptor>();
            // Replaces GetChanges so that it calls UpdateExistingTests with a null first argument
            // and two out targets, then returns an empty change list. The result is therefore
            // empty whatever state is stored.
            Isolate.WhenCalled(() => _FakeDataLayer.GetChanges()).DoInstead(cc => { _FakeDataLayer.UpdateExistingTests(null, out _ListWithFourTests, out _EmptyTestList); }).WillReturnCollectionValuesOf(new List<ICodeChange>());

            var actual = _FakeDataLayer.GetChanges();

            CollectionAssert.AreEquivalent(expected, actual.ToList());
        }

        #endregion

        #region Tests for DataLayer.GetFailingTests

        [TestMethod]
        public void GetFailingTest_EmptyDataLayer_ReturnsEmptyList()
        {
            var expected = new List<TestCaseDescriptor>();

            var actual = _FakeDataLayer.GetFailingTests();

            CollectionAssert.AreEquivalent(expected, actual.ToList());
        }

        [TestMethod]
        public void GetFailingTest_StaleConfig_ReturnsEmptyList()
        {
            _FakeDataLayer.UpdateTestMapping(FIRST_TEST, new List<MethodDescriptor>());
            var expected = new List<TestCaseDescriptor>();
            // Uses the same pattern for GetFailingTests: the replacement passes _EmptyTestList as
            // both out targets and returns an empty list.
            Isolate.WhenCalled(() => _FakeDataLayer.GetFailingTests()).DoInstead(cc => { _FakeDataLayer.UpdateExistingTests(null, out _EmptyTestList, out _EmptyTestList); }).WillReturnCollectionValuesOf(new List<TestCaseDescriptor>());
            // Changes are cleared before the overridden call, so only the override decides what
            // comes back.
            _FakeDataLayer.ClearChanges();

            var actual = _FakeDataLayer.GetFailingTests();

            CollectionAssert.AreEquivalent(expected, actual.ToList());
        }
        #endregion

        #region Tests for DataLayer.GetFailingTestsAndSVC

        [TestMethod]
        public void GetFailingTestsAndSvc_EmptyChanges_ReturnsEmptyList()
        {
            _FakeDataLayer.ClearChanges();

            // With no changes recorded, GetFailingTestsAndSvc returns nothing.
            var actual = _FakeDataLayer.GetFailingTestsAndSvc();
            
            Assert.AreEqual(0, actual.Count());
        }
        #endregion

        #region Tests for DataLayer.UpdateAppData

        [TestMethod]
        public void UpdateAppData_FailingTest_TestMethodMapping()
        {
            var emptyMethodList = new List<MethodDescriptor>();

            _FakeDataLayer.UpdateTestMapping(FIRST_TEST, emptyMethodList);

            // Mapping a test to an empty method list does not make it appear in
            // GetFailingTestsAndSvc's result.
            Assert.AreEqual(0, _FakeDataLayer.GetFailingTestsAndSvc().Count());

            _FakeDataLayer.ClearChanges();
        }

        [TestMethod]
        public void SaveAndLoad_UpdatedConfig_CorrectXmlCreated()
        {
            _FakeDataLayer.UpdateTestMapping(FIRST_TEST, new List<MethodDescriptor>());
            _FakeDataLayer.UpdateTestMapping(THIRD_TEST, new List<MethodDescriptor>());
            _FakeDataLayer.UpdateFailures(new List<TestCaseDescriptor> { FIRST_TEST, THIRD_TEST });
            var expectedFileName = @"SaveAndLoad_UpdatedConfig_CorrectXmlCreated.xml";
            // Save writes a file relative to the test's working directory, and LoadData reads it
            // back into the same instance, so the assertion checks that the failure list survives
            // the round trip.
            _FakeDataLayer.Save(expectedFileName);
            _FakeDataLayer.LoadData(expectedFileName);
            var expected = new List<TestCaseDescriptor> { FIRST_TEST, THIRD_TEST };

            var actual = _FakeDataLayer.GetFailingTests();
            CollectionAssert.AreEquivalent(expected, actual.ToList());
        }
        #endregion

        #region Tests for DataLayer.AddFailedTests

        [TestMethod]
        public void UpdateFailures_NewListFromEmpty_ConstructList()
        {
            var expectedTestList = new List<TestCaseDescriptor>() { FIRST_TEST, SECOND_TEST };
            var failedNunitTests = new List<TestCaseDescriptor>() { FIRST_TEST, SECOND_TEST };
            _FakeDataLayer.UpdateFailures(failedNunitTests);

            var actualTestList = _FakeDataLayer.GetFailingTests();

            CollectionAssert.AreEquivalent(expectedTestList, actualTestList.ToList());
        }

        [TestMethod]
        public void UpdateFailures_SubsetOfExistingList_UltimateListEqualsOldList()
        {
            var expectedTestList = new List<TestCaseDescriptor>() { FIRST_TEST, SECOND_TEST };
            var failedNunitTests = new List<TestCaseDescriptor>() { SECOND_TEST };
            // The first UpdateFailures call stores two failures and the second passes only
            // SECOND_TEST. The result still contains both, so a later update does not drop
            // failures that are missing from it.
            _FakeDataLayer.UpdateFailures(expectedTestList);

            _FakeDataLayer.UpdateFailures(failedNunitTests);
            var actualTestList = _FakeDataLayer.GetFailingTests();

            CollectionAssert.AreEquivalent(expectedTestList, actualTestList.ToList());
        }

        [TestMethod]
        public void UpdateFailures_NullList_NoChangeToFailures()
        {
            var expectedTestList = new List<TestCaseDescriptor>() { FIRST_TEST, SECOND_TEST };
            var failedNunitTests = new List<TestCaseDescriptor>() { SECOND_TEST };
            _FakeDataLayer.UpdateFailures(expectedTestList);

            // A null list leaves the stored failures unchanged and does not throw.
            _FakeDataLayer.UpdateFailures(null);
            var actualTestList = _FakeDataLayer.GetFailingTests();

            CollectionAssert.AreEquivalent(expectedTestList, actualTestList.ToList());
        }

        [TestMethod]
        public void UpdateFailures_BulkAddition_UltimateListInNewOrder()
        {
            var oldTestList = new List<TestCaseDescriptor>() { SECOND_TEST };
            _FakeDataLayer.UpdateFailures(oldTestList);
            var failedNunitTests = new List<TestCaseDescriptor>() { FIRST_TEST };
            // The expected list puts the older failure first, but AreEquivalent ignores order, so
            // only membership is checked.
            var expectedTestList = new List<TestCaseDescriptor>() { SECOND_TEST, FIRST_TEST };

            _FakeDataLayer.UpdateFailures(failedNunitTests);
            var actualTestList = _FakeDataLayer.GetFailingTests();

            CollectionAssert.AreEquivalent(expectedTestList, actualTestList.ToList());
        }
        #endregion

        #region Resets the DataLayer

        [TestMethod]
        public void Reset_InitializeState_FieldsNulled()
        {
            // Reset empties the changes, the failing tests and the profiler parser's data, and
            // each is checked by its count.
            _FakeDataLayer.Reset();

            Assert.AreEqual(0, _FakeDataLayer.GetChanges().Count());
            Assert.AreEqual(0, _FakeDataLayer.GetFailingTests().Count());
            Assert.AreEqual(0, _FakeDataLayer.ProfilerParser.Data.Count());
        }
        #endregion
    }
}
