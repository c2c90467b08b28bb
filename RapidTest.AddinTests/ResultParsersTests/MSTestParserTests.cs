/*
 * Tests MSTestResultParser against sample .trx result files. A result is loaded either by path
 * with ParseResultFile or as already-read text with ParseResults, and NumberOfFailing,
 * NumberPassing and the list from GetFailures are read only after that call. A missing path is
 * expected to throw ArgumentException, while a file that exists but is not in MSTest format throws
 * ApplicationException. The sample runs cover all-passing, one failure, five failures over two
 * assemblies, a test that cannot be run and an inconclusive test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace RapidTest.Addin.ResultParsers.UnitTests
{
    [TestClass]
    [DeploymentItem(@"ResultParsersTests/RunData/MSTest")]
    public class MSTestParserTests
    {

        [TestMethod]
        public void ParseResultFile_MSTestResultFile_Succeed()
        {
            MSTestResultParser parser = new MSTestResultParser();
            // No assertion: the test passes as long as parsing a valid file raises no exception.
            parser.ParseResultFile(@"MSTestPassingResults.trx");
        }

        [TestMethod]
        [ExpectedException(typeof(ArgumentException))]
        public void ParseResultFile_NoneExistantFile_ThrowsException()
        {
            MSTestResultParser parser = new MSTestResultParser();
            parser.ParseResultFile("ILLEGAL_FILE");
        }

        [TestMethod]
        [ExpectedException(typeof(ApplicationException))]
        public void ParseResultFile_NotMSTestResultFile_ThrowsException()
        {
            MSTestResultParser parser = new MSTestResultParser();
            parser.ParseResultFile(@"NotMSTestResultFile.trx");
        }

        [TestMethod]
        [ExpectedException(typeof(ApplicationException))]
        public void ParseResults_NotMSTestFormat_ThrowException()
        {
            // ParseResults takes the file's text, not a path, and must reject the same non-MSTest
            // content with ApplicationException; the text is fully read before the parser sees it.
            using (StreamReader sr = new StreamReader(@"NotMSTestResultFile.trx"))
            {
                string inputFile = sr.ReadToEnd();
                MSTestResultParser parser = new MSTestResultParser();
                parser.ParseResults(inputFile);
            }
        }

        [TestMethod]
        public void ParseResults_MSTestResultFile_Succeed()
        {
            using (StreamReader sr = new StreamReader(@"MSTestPassingResults.trx"))
            {
                string inputFile = sr.ReadToEnd();
                MSTestResultParser parser = new MSTestResultParser();
                parser.ParseResults(inputFile);

                int failures = parser.NumberOfFailing;

                Assert.AreEqual(0 , failures);
            }
        }

        // run with no failures
        [TestMethod]
        public void NumberOfFailingTests_RunWithNoFailure_ReturnsZero()
        {

            MSTestResultParser parser = new MSTestResultParser();
            parser.ParseResultFile(@"MSTestPassingResults.trx");

            int failures = parser.NumberOfFailing;

            Assert.AreEqual(0, failures);
        }

        [TestMethod]
        public void NumberOfFailingTests_RunWithOneFailureSingleDll_ReturnsOne()
        {

            MSTestResultParser parser = new MSTestResultParser();
            parser.ParseResultFile(@"MSTestOneFailureSingleDll.trx");

            int failures = parser.NumberOfFailing;

            Assert.AreEqual(1, failures);
        }

        [TestMethod]
        [Ignore]
        public void NumberOfFailingTests_RunWithFailuresInTwoDlls_ReturnsFive()
        {

            MSTestResultParser parser = new MSTestResultParser();
            parser.ParseResultFile(@"MSTestFiveFailuresTwoDll.trx");

            int failures = parser.NumberOfFailing;

            Assert.AreEqual(5, failures);
        }

        [TestMethod]
        public void NumberOfPassing_RunWith179TestsAllPassing_Return179()
        {

            MSTestResultParser parser = new MSTestResultParser();
            parser.ParseResultFile(@"MSTestPassingResults.trx");

            int passingTests = parser.NumberPassing;

            // The all-passing sample holds 179 tests, so every one of them counts as passing.
            Assert.AreEqual(179, passingTests);
        }

        [TestMethod]
        public void NumberOfPassing_RunWithTestThatCantBeRun_ReturnZero()
        {

            MSTestResultParser parser = new MSTestResultParser();
            parser.ParseResultFile(@"RunWithTestCaseThatCantBeRun.trx");


            // A test that could not be run is not counted as passing, so this run reports 0; the
            // same file yields one entry from GetFailures below.
            int passingTests = parser.NumberPassing;

            Assert.AreEqual(0, passingTests);
        }

        [TestMethod]
        public void NumberOfPassing_RunWith5FailuresAnd3Passing_Returns3()
        {
            MSTestResultParser parser = new MSTestResultParser();
            // Mixed run: the 5 failed results are excluded, leaving 3 passing.
            parser.ParseResultFile(@"5Failures3PassingSingleDLL.trx");

            int passingTests = parser.NumberPassing;

            Assert.AreEqual(3, passingTests);
  
        }

        [TestMethod]
        public void GetFailures_RunWithNoFailures_ReturnsEmptyList()
        {
            MSTestResultParser parser = new MSTestResultParser();
            parser.ParseResultFile(@"MSTestPassingResults.trx");

            IList<FailureData> failures = parser.GetFailures();

            // An all-passing run must give an empty list rather than null, since Count is read
            // directly.
            Assert.AreEqual(0, failures.Count);
        }
        
        [TestMethod]
        public void GetFailures_RunWithOneFailureSingleDll_ReturnCorrectData()
        {
            MSTestResultParser parser = new MSTestResultParser();
            parser.ParseResultFile(@"MSTestOneFailureSingleDll.trx");

            IList<FailureData> failures = parser.GetFailures();
            Assert.AreEqual(1, failures.Count);

            // Message and StackTrace are checked by substring, so extra text around the recorded
            // exception message or stack frame does not break the test.
            StringAssert.Contains(failures[0].Message, "Test method RapidTest.Addin.ResultParsers.UnitTests.MSTestParserTests.ParseResultFile_MSTestResultFile_Succeed threw exception:");
            StringAssert.Contains(failures[0].StackTrace, @"MSTestResultParser.cs(89,0) : RapidTest.Addin.ResultParsers.MSTestResultParser.VerifyNUnitFile");

            // The expected descriptor is built from the assembly path, the fully qualified test
            // class and the method name as recorded in the sample file, and must equal the parsed
            // one by value.
            RapidTest.Addin.Descriptors.TestCaseDescriptor td = new RapidTest.Addin.Descriptors.TestCaseDescriptor(@"E:/Users/devuser/Documents/RapidTest/RapidTest.AddinTests/bin/Debug/RapidTest.AddinTests.DLL",
               @"RapidTest.Addin.ResultParsers.UnitTests.MSTestParserTests", @"ParseResultFile_MSTestResultFile_Succeed");
            Assert.AreEqual(td, failures[0].TestDescriptor);

        }

        [TestMethod]
        public void GetFailures_RunWithFiveFailuresTwoDlls_ReturnCorrectData()
        {
            MSTestResultParser parser = new MSTestResultParser();
            parser.ParseResultFile(@"MSTestFiveFailuresTwoDll.trx");

            IList<FailureData> failures = parser.GetFailures();
            // Failures from both assemblies are gathered into one list, 5 in all.
            Assert.AreEqual(5, failures.Count);

        }

        [TestMethod]
        [Ignore]
        public void GetFailures_RunWithIgnoredTests_ReturnZero()
        {
            MSTestResultParser parser = new MSTestResultParser();
            parser.ParseResultFile(@"RunWithIgnoredTests.trx");

            IList<FailureData> failures = parser.GetFailures();
            Assert.AreEqual(0, failures.Count);

        }

        [TestMethod]
        public void GetFailures_RunWithInconclusiveTests_ReturnZero()
        {
            MSTestResultParser parser = new MSTestResultParser();
            parser.ParseResultFile(@"RunWithinconclusiveTest.trx");

            IList<FailureData> failures = parser.GetFailures();
            // Despite the method name, an inconclusive result is expected to appear as one entry
            // in the failure list.
            Assert.AreEqual(1, failures.Count);

        }

        [TestMethod]
        public void GetFailures_RunWithTestThatCantBeRun_ReturnOne()
        {
            MSTestResultParser parser = new MSTestResultParser();
            parser.ParseResultFile(@"RunWithTestCaseThatCantBeRun.trx");

            IList<FailureData> failures = parser.GetFailures();
            // A test that cannot be run appears as one failure here, while NumberPassing for the
            // same file is 0.
            Assert.AreEqual(1, failures.Count);

        }

    }

}
