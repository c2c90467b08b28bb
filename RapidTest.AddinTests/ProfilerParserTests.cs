/*
 * Tests ProfilerParser through its IParser interface: LoadData reads a profiler output file, after
 * which Data holds one entry per test, each pairing a TestCaseDescriptor with the list of
 * MethodDescriptor values that test went through. A missing file must raise ArgumentException, and
 * the sample 1Test.xml must yield one test covering two methods.
 */
using System;
using RapidTest.Addin.TestSelection;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RapidTest.Addin.Descriptors;
using System.Collections.Generic;
using TypeMock;
using TypeMock.ArrangeActAssert;

namespace RapidTest.AddinTests
{
    [TestClass]
    [Isolated]
    [DeploymentItem(@"RapidTest.AddinTests\TestSelectorTests\TestData")]
    public class ProfilerParserTests
    {
        [TestMethod]
        [ExpectedException(typeof(ArgumentException))]
        public void LoadData_NotExisitingFile_ThrowsException()
        {
            IParser target = new ProfilerParser();

            target.LoadData("NO_SUCH_FILE");
        }

        [TestMethod]
        public void Data_1TestXml_RetrievesAllMethosForThatTest()
        {
            IParser target = new ProfilerParser();

            target.LoadData("1Test.xml");
            var result = target.Data;
            Assert.AreEqual(1, result.Count);
            Assert.AreEqual(2, result[0].Methods.Count);

        }

        [TestMethod] 
        public void Data_1TestXml_TestDataIsCorrect()
        {
            IParser target = new ProfilerParser();

            target.LoadData("1Test.xml");
            var expectedTestData = new TestCaseDescriptor("Tests.dll", "ProfilerTestRuns.TestsGoingThroughDummy", "Test1");

            TestCaseDescriptor actualTestData = target.Data[0].Test;

            // The expected descriptor is a separate instance, so this passes only if
            // TestCaseDescriptor compares by value.
            Assert.AreEqual(expectedTestData, actualTestData);
        }

        [TestMethod]
        public void Data_1TestXml_MethodsDataIsCorrect()
        {
            IParser target = new ProfilerParser();

            target.LoadData("1Test.xml");
            var actualMethods = target.Data[0].Methods;
            var expectedMethods = new List<MethodDescriptor>
                                       {
                                           new MethodDescriptor("ProfilerTestRuns.DummyClass", ".ctor"),
                                           new MethodDescriptor("ProfilerTestRuns.DummyClass", "get_FileName")
                                       };

            // AreEquivalent ignores order, so the constructor and the getter may come back in
            // either order, but each MethodDescriptor must match by value.
            CollectionAssert.AreEquivalent(actualMethods, expectedMethods);

        }

    }
}
