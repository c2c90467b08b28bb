/*
 * Tests SolutionParser, which walks a faked Visual Studio solution to list its test cases and to
 * detect the testing framework in use. Setup rebuilds the fake projects and solution contexts
 * before every test. Each test picks projects and contexts, passes them to SetupFakeSolution to
 * get a fake DTE, and hands that to the parser. A project whose context is the excluded one
 * contributes no tests, a production-only solution yields no tests and an Unknown framework, and a
 * single-framework solution reports that framework.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Permissions;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RapidTest.Addin.Descriptors;
using RapidTest.Addin.TestSelection;
using TypeMock.ArrangeActAssert;

namespace RapidTest.AddinTests
{
    [Isolated]
    [TestClass]
    public partial class SolutionParserTests
    {
        private const string PRODUCTION_PROJECT = "Production";
        private const string TEST_PROJECT1 = "TestProject1";
        private const string TEST_PROJECT2 = "TestProject2";
        /// <summary>
        /// Fakes for the three kinds of project a test solution is built from: NUnit tests, MSTest
        /// tests and plain production code.
        /// </summary>
        private ProjectParser _fakeNunitProject;
        private ProjectParser _fakeMSTestProject;
        private ProjectParser _fakeProductionProject;
        /// <summary>
        /// Contexts matching the projects above; the excluded NUnit context replaces the normal one
        /// in the exclusion test, where it must remove that project's tests from the result.
        /// </summary>
        private SolutionContext _fakeNunitConfiguration;
        private SolutionContext _fakeMSTestConfiguration;
        private SolutionContext _fakeProductionConfiguration;
        private SolutionContext _fakeExcludedNunitConfiguration;

        /// <summary>
        /// Expected descriptors, built from project name, fully qualified class name and test name:
        /// Test1 and Test2 sit in TestProject1.TestClass1, Test3 and Test4 in
        /// TestProject2.TestClass2. AreEquivalent matches them against the parser's output by
        /// Equals, ignoring order.
        /// </summary>
        private readonly TestCaseDescriptor TEST_NAME1 = new TestCaseDescriptor("TestProject1", "TestProject1.TestClass1", "Test1");
        private readonly TestCaseDescriptor TEST_NAME2 = new TestCaseDescriptor("TestProject1", "TestProject1.TestClass1", "Test2");
        private readonly TestCaseDescriptor TEST_NAME3 = new TestCaseDescriptor("TestProject2", "TestProject2.TestClass2", "Test3");
        private readonly TestCaseDescriptor TEST_NAME4 = new TestCaseDescriptor("TestProject2", "TestProject2.TestClass2", "Test4");

        /// <summary>
        /// Runs before every test, so each one starts from fresh fakes instead of ones configured
        /// by a previous test.
        /// </summary>
        [TestInitialize]
        public void Setup()
        {
            _fakeNunitProject = GetFakeNunitTestProject();
            _fakeMSTestProject = GetFakeMSTestTestProject();
            _fakeProductionProject = GetFakeProductionProject();
            _fakeNunitConfiguration = GetFakeNunitConfiguration();
            _fakeMSTestConfiguration = GetFakeMSTestConfiguration();
            _fakeProductionConfiguration = GetFakeProductionConfiguration();
            _fakeExcludedNunitConfiguration = GetFakeNunitExcludedConfiguration();
        }

        [TestMethod]
        public void GetAllTestsInSolution_WhenSolutionContainsNoTestProjects_ReturnsEmptyList()
        {
            List<ProjectParser> projects = new List<ProjectParser>
                                               {
                                                   _fakeProductionProject
                                               };
            List<SolutionContext> contexts = new List<SolutionContext>
                                                 {
                                                     _fakeProductionConfiguration
                                                 };
            // The fake DTE exposes only these projects and contexts, so the parser sees a solution
            // with production code and nothing else.
            var fakeDte = SetupFakeSolution(projects, contexts);
            var target = new SolutionParser(fakeDte);

            IList<TestCaseDescriptor> results = target.GetAllTestsInSolution();

            // The expected list is empty, so its element type does not matter; this only checks
            // that the result has no items.
            CollectionAssert.AreEquivalent(results as IList, new List<string>());
        }

        [TestMethod]
        public void GetAllTestsInSolution_GivenSolutionWithNUnitTests_ReturnsAllTests()
        {
            List<ProjectParser> projects = new List<ProjectParser>
                                               {
                                                   _fakeNunitProject,
                                                   _fakeMSTestProject
                                               };
            List<SolutionContext> contexts = new List<SolutionContext>
                                                 {
                                                     _fakeNunitConfiguration,
                                                     _fakeMSTestConfiguration
                                                 };
            var fakeDte = SetupFakeSolution(projects, contexts);
            var target = new SolutionParser(fakeDte);

            // Both test projects are active, so tests from NUnit and MSTest projects alike are
            // collected: 2 + 2 = 4 descriptors.
            IList<TestCaseDescriptor> results = target.GetAllTestsInSolution();
            var expected = new List<TestCaseDescriptor>
                               {
                                   TEST_NAME1, TEST_NAME2, TEST_NAME3, TEST_NAME4
                               };
            CollectionAssert.AreEquivalent(results as ICollection, expected);
        }

        [TestMethod]
        public void GetAllTestInSolution_WithDisbaledTestProject_ReturnsOnlyTestInActiveProject()
        {
            List<ProjectParser> projects = new List<ProjectParser>
                                               {
                                                   _fakeNunitProject,
                                                   _fakeMSTestProject
                                               };
            // Same projects as the previous test, but the NUnit project now has the excluded
            // context. Only TestProject2's Test3 and Test4 should remain, so TestProject1 must be
            // the NUnit project.
            List<SolutionContext> contexts = new List<SolutionContext>
                                                 {
                                                     _fakeExcludedNunitConfiguration,
                                                     _fakeMSTestConfiguration
                                                 };
            var fakeDte = SetupFakeSolution(projects, contexts);
            var target = new SolutionParser(fakeDte);

            IList<TestCaseDescriptor> results = target.GetAllTestsInSolution();
            var expected = new List<TestCaseDescriptor>
                               {
                                   TEST_NAME3, TEST_NAME4
                               };

            CollectionAssert.AreEquivalent(results as ICollection, expected);
        }

        [TestMethod]
        public void GetTestingFramework_OnSolutionUsingMSTest_ReturnsMSTest()
        {
            List<ProjectParser> projects = new List<ProjectParser>
                                               {
                                                   _fakeMSTestProject
                                               };
            List<SolutionContext> contexts = new List<SolutionContext>
                                                 {
                                                     _fakeMSTestConfiguration
                                                 };
            var fakeDte = SetupFakeSolution(projects, contexts);
            var target = new SolutionParser(fakeDte);

            // With a single MSTest project, the framework is expected to come straight from that
            // project.
            var result = target.GetTestingFramework();

            Assert.AreEqual(TestingFramework.MSTest, result);
        }
        [TestMethod]
        public void GetTestingFramework_OnSolutionUsingNunit_ReturnsNunit()
        {
            List<ProjectParser> projects = new List<ProjectParser>
                                               {
                                                   _fakeNunitProject
                                               };
            List<SolutionContext> contexts = new List<SolutionContext>
                                                 {
                                                     _fakeNunitConfiguration
                                                 };
            var fakeDte = SetupFakeSolution(projects, contexts);
            var target = new SolutionParser(fakeDte);

            // The NUnit counterpart of the test above, so detection must tell the two kinds of
            // project apart.
            var result = target.GetTestingFramework();

            Assert.AreEqual(TestingFramework.NUnit, result);
        }

        /// <summary>
        /// Marked Ignore, so the mixed NUnit and MSTest case is not run and no result is enforced
        /// for it.
        /// </summary>
        [TestMethod]
        [Description("need to think on how t deal with this situation")]
        [Ignore]
        public void GetTestingFramework_OnMixedSolution_ThrowsException()
        {
            List<ProjectParser> projects = new List<ProjectParser>
                                               {
                                                   _fakeNunitProject,
                                                   _fakeMSTestProject
                                               };
            List<SolutionContext> contexts = new List<SolutionContext>
                                                 {
                                                     _fakeNunitConfiguration,
                                                     _fakeMSTestConfiguration
                                                 };
            var fakeDte = SetupFakeSolution(projects, contexts);
            var target = new SolutionParser(fakeDte);

            var result = target.GetTestingFramework();

            Assert.AreEqual(TestingFramework.Unknown, result);
        }

        [TestMethod]
        public void GetTestingFramework_OnSolutionWithNoTests_ReturnsUnknown()
        {
            List<ProjectParser> projects = new List<ProjectParser>
                                               {
                                                   _fakeProductionProject
                                               };
            List<SolutionContext> contexts = new List<SolutionContext>
                                                 {
                                                     _fakeProductionConfiguration
                                                 };
            var fakeDte = SetupFakeSolution(projects, contexts);
            var target = new SolutionParser(fakeDte);

            var result = target.GetTestingFramework();

            // A solution holding only production code has no framework to report, so Unknown is
            // expected.
            Assert.AreEqual(TestingFramework.Unknown, result);
        }
    }
}
