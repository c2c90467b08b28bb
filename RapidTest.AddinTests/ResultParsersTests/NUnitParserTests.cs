/*
 * Tests NUnitResultParser against sample NUnit XML result files, following the same pattern as the
 * MSTest parser tests: load with ParseResultFile or ParseResults, then read NumberOfFailing,
 * NumberPassing and GetFailures. The expected counts come from the NUnit samples, such as 4
 * passing tests in the clean run, 5 failures across two assemblies, and no failures for a run with
 * ignored tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace RapidTest.Addin.ResultParsers.UnitTests
{
    [TestClass]
    [DeploymentItem(@"ResultParsersTests/RunData")]
    public class NUnitParserTests
    {

        [TestMethod]
        public void ParseResultFile_NunitResultFile_Succeed()
        {
            NUnitResultParser parser = new NUnitResultParser();
            // Passes if loading a valid NUnit file throws nothing.
            parser.ParseResultFile(@"NunitPassingResults.xml");
        }

        [TestMethod]
        [ExpectedException(typeof(ArgumentException))]
        public void ParseResultFile_NoneExistantFile_ThrowsException()
        {
            NUnitResultParser parser = new NUnitResultParser();
            // A missing path must raise ArgumentException; content that is present but not NUnit
            // output raises ApplicationException instead.
            parser.ParseResultFile("ILLEGAL_FILE");
        }

        [TestMethod]
        [ExpectedException(typeof(ApplicationException))]
        public void ParseResultFile_NotNunitResultFile_ThrowsException()
        {
            NUnitResultParser parser = new NUnitResultParser();
            parser.ParseResultFile(@"NotNunitResultFile.xml");
        }

        [TestMethod]
        [ExpectedException(typeof(ApplicationException))]
        public void ParseResults_NotNUnitFormat_ThrowException()
        {
            // The text is read and the reader closed before parsing, so ParseResults sees only the
            // string and never the file.
            string inputFile;
            using (StreamReader sr = new StreamReader(@"NotNunitResultFile.xml"))
            {           
                inputFile = sr.ReadToEnd();
            }
            NUnitResultParser parser = new NUnitResultParser();
            parser.ParseResults(inputFile);
        }

        [TestMethod]
        public void ParseResults_NunitResultFile_Succeed()
        {
            string inputFile;
            using (StreamReader sr = new StreamReader(@"NunitPassingResults.xml"))
            {
                inputFile = sr.ReadToEnd();
            }
            NUnitResultParser parser = new NUnitResultParser();
            parser.ParseResults(inputFile);

            int failures = parser.NumberOfFailing;

            Assert.AreEqual(0, failures);
        }

        // run with no failures
        [TestMethod]
        public void NumberOfFailingTests_RunWithNoFailure_ReturnsZero()
        {

            NUnitResultParser parser = new NUnitResultParser();
            parser.ParseResultFile(@"NunitPassingResults.xml");

            int failures = parser.NumberOfFailing;

            Assert.AreEqual(0, failures);
        }

        [TestMethod]
        public void NumberOfFailingTests_RunWithOneFailureSingleDll_ReturnsOne()
        {

            NUnitResultParser parser = new NUnitResultParser();
            parser.ParseResultFile(@"NUnitOneFailureSingleDll.xml");

            int failures = parser.NumberOfFailing;

            Assert.AreEqual(1, failures);
        }

        [TestMethod]
        public void NumberOfFailingTests_RunWithFailuresInTwoDlls_ReturnsFive()
        {

            NUnitResultParser parser = new NUnitResultParser();
            parser.ParseResultFile(@"NUnitFiveFailuresTwoDll.xml");

            int failures = parser.NumberOfFailing;

            // The five failures are spread over two assemblies, and the count covers both.
            Assert.AreEqual(5, failures);
        }

        [TestMethod]
        public void NumberOfPassing_RunWith4TestsAllPassing_ReturnFour()
        {

            NUnitResultParser parser = new NUnitResultParser();
            parser.ParseResultFile(@"NunitPassingResults.xml");


            int passingTests = parser.NumberPassing;

            // The clean sample holds 4 tests and all of them pass.
            Assert.AreEqual(4, passingTests);
        }

        [TestMethod]
        public void NumberOfPassing_RunWithTestThatCantBeRun_ReturnZero()
        {

            NUnitResultParser parser = new NUnitResultParser();
            parser.ParseResultFile(@"RunWithTestCaseThatCantBeRun.xml");


            // A test that could not be run is not counted as passing, yet GetFailures below
            // returns it as one failure.
            int passingTests = parser.NumberPassing;

            Assert.AreEqual(0, passingTests);
        }

        [TestMethod]
        public void NumberOfPassing_RunWith2Tests1Failure_ReturnOne()
        {

            NUnitResultParser parser = new NUnitResultParser();
            parser.ParseResultFile(@"NUnitOneFailureSingleDll.xml");

            // This sample holds two tests, one failed, so 2 - 1 = 1 passes.
            int passingTests = parser.NumberPassing;

            Assert.AreEqual(1, passingTests);
        }


        [TestMethod]
        public void GetFailures_RunWithNoFailures_ReturnsEmptyList()
        {
            NUnitResultParser parser = new NUnitResultParser();
            parser.ParseResultFile(@"NunitPassingResults.xml");

            IList<FailureData> failures = parser.GetFailures();

            // An all-passing run must give an empty list, not null, because Count is read straight
            // away.
            Assert.AreEqual(0, failures.Count);
        }

        [TestMethod]
        public void GetFailures_RunWithOneFailureSingleDll_ReturnCorrectData()
        {
            NUnitResultParser parser = new NUnitResultParser();
            parser.ParseResultFile(@"NUnitOneFailureSingleDll.xml");

            IList<FailureData> failures = parser.GetFailures();
            Assert.AreEqual(1, failures.Count);

            // The message is compared exactly, while the stack trace only has to contain the frame
            // for the failing line.
            Assert.AreEqual("Test2 failed with No Reason", failures[0].Message);
            StringAssert.Contains(failures[0].StackTrace, @"\DummyProjects\1FailingTest\Class1.cs(16,0) : DummyTests3.TestClass1.Test2()");

        }

        [TestMethod]
        public void GetFailures_RunWithFiveFailuresTwoDlls_ReturnCorrectData()
        {
            NUnitResultParser parser = new NUnitResultParser();
            parser.ParseResultFile(@"NUnitFiveFailuresTwoDll.xml");

            IList<FailureData> failures = parser.GetFailures();
            // GetFailures returns one entry for each failing test across both assemblies, matching
            // NumberOfFailing for the same file.
            Assert.AreEqual(5, failures.Count);

        }

        [TestMethod]
        public void GetFailures_RunWithIgnoredTests_ReturnZero()
        {
            NUnitResultParser parser = new NUnitResultParser();
            parser.ParseResultFile(@"RunWithIgnoredTests.xml");

            IList<FailureData> failures = parser.GetFailures();
            // Ignored tests must not be reported as failures, so the list stays empty.
            Assert.AreEqual(0, failures.Count);

        }

        [TestMethod]
        public void GetFailures_RunWithTestThatCantBeRun_ReturnOne()
        {
            NUnitResultParser parser = new NUnitResultParser();
            parser.ParseResultFile(@"RunWithTestCaseThatCantBeRun.xml");

            IList<FailureData> failures = parser.GetFailures();
            Assert.AreEqual(1, failures.Count);

        }

        [TestMethod]
        public void GetFailures_RunWithInconclusiveTest_ReturnOne()
        {
            NUnitResultParser parser = new NUnitResultParser();
            // The file name carries the doubled .xml extension as it stands, so the deployed
            // sample must be named the same way.
            parser.ParseResultFile(@"NUnitInconclusiveTest.xml.xml");

            IList<FailureData> failures = parser.GetFailures();
            // An inconclusive test is expected to show up as one failure.
            Assert.AreEqual(1, failures.Count);

        }

        [TestMethod]
        public void ParseResultFile_GregExample_Succeed()
        {
            NUnitResultParser parser = new NUnitResultParser();
            parser.ParseResultFile(@"GregExample.xml");

            // No fixed number here: the test only checks that the failure count and the length of
            // the failure list agree for this sample.
            Assert.AreEqual(parser.NumberOfFailing , parser.GetFailures().Count);
        }

    }

}
