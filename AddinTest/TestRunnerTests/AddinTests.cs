/*
 * Integration tests that hand lists of TestCaseDescriptor entries to a real NUnitRunner and check
 * how many tests the returned result reports. Each descriptor names a compiled dummy assembly on
 * disk, a class and a method. Every test builds its own runner, so the two path fields are the
 * only state the tests share. The dummy projects must already be built in Debug at those paths, or
 * the runner has nothing to load.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RapidTest.Addin.Descriptors;
using RapidTest.TestRunner;
using TypeMock.ArrangeActAssert;

namespace RapidTest.AddinTests.TestRunnerTests
{
    [TestClass]
    public class NUnitRunnerTests
    {
        /// <summary>
        /// The path climbs three directories up from the working directory, so it only resolves
        /// when the tests run from a folder at that depth below the solution.
        /// </summary>
        static readonly string File1FailingTest = Environment.CurrentDirectory + "\\..\\..\\..\\DummyProjects\\1FailingTest\\bin\\Debug\\1FailingTest.dll";
        static readonly string File1PassingTest = Environment.CurrentDirectory + "\\..\\..\\..\\DummyProjects\\1PassingTest\\bin\\Debug\\1PassingTest.dll";

        [TestMethod]
        public void RunTests_GivenOneClassAndOneTest_RunOneTest()
        {
            //Assign
            var executions = new List<TestCaseDescriptor> 
            { 
                new TestCaseDescriptor(dllFileName: File1FailingTest, className: "DummyTests3.TestClass1", methodName:"Test1")
            };

            //act
            NUnitRunner testRunner = new NUnitRunner();
            var result = testRunner.RunTests(executions);

            //Assert
            var results = new NUnit.Util.ResultSummarizer(result);
            // ResultSummarizer walks the whole result tree and counts the tests that actually
            // executed, so a single descriptor should give exactly 1.
            Assert.AreEqual(1, results.TestsRun);
        }

        [TestMethod]
        public void RunTests_GivenOneClassWithTwoTests_RunTwoTests()
        {
            //Assign
            var executions = new List<TestCaseDescriptor> 
            { 
                new TestCaseDescriptor(dllFileName: File1FailingTest, className: "DummyTests3.TestClass1", methodName:"Test1"),
                new TestCaseDescriptor(dllFileName: File1FailingTest, className: "DummyTests3.TestClass1", methodName:"Test2")
            };

            //act
            NUnitRunner testRunner = new NUnitRunner();
            var result = testRunner.RunTests(executions);

            //Assert
            var results = new NUnit.Util.ResultSummarizer(result);
            Assert.AreEqual(2, results.TestsRun);
        }

        [TestMethod]
        public void RunTests_GivenTwoClassesWithOneTestEach_RunTwoTests()
        {
            //Assign
            var executions = new List<TestCaseDescriptor> 
            { 
                new TestCaseDescriptor(dllFileName: File1FailingTest, className: "DummyTests3.TestClass1", methodName:"Test1"),
                new TestCaseDescriptor(dllFileName: File1PassingTest, className: "DummyTests3.TestClass1", methodName:"Test1")
            };

            //act
            NUnitRunner testRunner = new NUnitRunner();
            // The two descriptors point at different assemblies. This checks the count of direct
            // child results rather than the summarized tests-run count, so it expects one child
            // entry per assembly.
            var result = testRunner.RunTests(executions);

            //Assert
            Assert.AreEqual(2, result.Results.Count);
        }

        /// <summary>
        /// The same class and method are listed twice, and the test expects the runner to collapse
        /// the duplicate into a single execution.
        /// </summary>
        [TestMethod]
        public void RunTests_GivenSameTestTwice_RunTestOnce()
        {
            //Assign
            var executions = new List<TestCaseDescriptor> 
            { 
                new TestCaseDescriptor(dllFileName: File1FailingTest, className: "DummyTests3.TestClass1", methodName:"Test1"),
                new TestCaseDescriptor(dllFileName: File1FailingTest, className: "DummyTests3.TestClass1", methodName:"Test1")
            };

            //act
            NUnitRunner testRunner = new NUnitRunner();
            var result = testRunner.RunTests(executions);

            //Assert
            var results = new NUnit.Util.ResultSummarizer(result);
            Assert.AreEqual(1, results.TestsRun);
        }


    }
}
