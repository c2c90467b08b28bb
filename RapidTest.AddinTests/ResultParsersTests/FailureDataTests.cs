using Microsoft.VisualStudio.TestTools.UnitTesting;
using RapidTest.Addin.Descriptors;
using RapidTest.Addin.ResultParsers;
using System.Linq;
using System.Xml.Linq;
using System;

namespace RapidTest.AddinTests.ResultParsersTests
{
    [TestClass]
    public class FailureDataTests
    {
        /// <summary>
        /// Shared descriptor passed to every FailureData built in these tests.
        /// </summary>
        private readonly TestCaseDescriptor DUMMY_TEST = new TestCaseDescriptor(@"bla", @"bla", @"bla");

        private string stackTrace = "at Production.SomeClass.Method2() in C:\\Users\\Talsavel\\Documents\\RapidTest\\RapidTest-OpenSource\\4FailingTests\\Class2.cs:line 60"
    + Environment.NewLine
    + "at Production.SomeClass.Method1() in C:\\Users\\Talsavel\\Documents\\RapidTest\\RapidTest-OpenSource\\4FailingTests\\Class1.cs:line 64"
    + Environment.NewLine
    + "at DummyTests2.TestClass2.Test2() in C:\\Users\\Talsavel\\Documents\\RapidTest\\RapidTest-OpenSource\\4FailingTests\\Class1.cs:line 44"
    + Environment.NewLine;

        /// <summary>
        /// Nests Assembly, Namespace and TestFixture suites around one failed test case, whose
        /// failure element carries a message and a CDATA stack trace.
        /// </summary>
        private string testSuiteString = @"<test-suite type=""Assembly"" name=""1FailingTest\bin\Debug\1FailingTest.dll"" executed=""True"" success=""False"" time=""0.089"" asserts=""0"">
<results>
<test-suite type=""Namespace"" name=""DummyTests3"" executed=""True"" success=""False"" time=""0.076"" asserts=""0"">
<results>
<test-suite type=""TestFixture"" name=""TestClass1"" executed=""True"" success=""False"" time=""0.071"" asserts=""0"">
<results>
<test-case name=""DummyTests3.TestClass1.Test2"" executed=""True"" success=""False"" time=""0.022"" asserts=""0"">
<failure>
<message><![CDATA[Test2 failed with No Reason]]></message>
<stack-trace><![CDATA[at DummyTests3.TestClass1.Test2() in C:\Users\Talsavel\Documents\RapidTest\RapidTest-OpenSource\1FailingTest\Class1.cs:line 16
]]></stack-trace>
</failure>
</test-case>
</results>
</test-suite>
</results>
</test-suite>
</results>
</test-suite>";

        /// <summary>
        /// Uses the same nesting, but the test case has result Inconclusive and a reason element
        /// that holds only a message, with no stack trace.
        /// </summary>
        private string inconcusiveTestSuiteString = @"<test-suite type=""Assembly"" name=""1FailingTest\bin\Debug\1FailingTest.dll"" executed=""True"" success=""False"" time=""0.089"" asserts=""0"">
<results>
<test-suite type=""Namespace"" name=""DummyTests3"" executed=""True"" success=""False"" time=""0.076"" asserts=""0"">
<results>
<test-suite type=""TestFixture"" name=""TestClass1"" executed=""True"" success=""False"" time=""0.071"" asserts=""0"">
<results>
<test-case name=""DummyTests3.TestClass1.DoesSomethingElseWithMethod5"" executed=""True"" result=""Inconclusive"" success=""False"" time=""0.093"" asserts=""0"">
<reason>
<message><![CDATA[Test2 failed. Inconclusive]]></message>
</reason>
</test-case>
</results>
</test-suite>
</results>
</test-suite>
</results>
</test-suite>";

        [TestMethod]
        public void ParseLineNumber_DeepStackTrace_CorrectLineNumber()
        {
            var failure = new FailureData("error", stackTrace, DUMMY_TEST);

            var actual = failure.LineNumber;

            Assert.AreEqual(60, actual);
        }
        
        [TestMethod]
        public void ParseLineNumber_5DigitsLineNumber_ParseCorrectNumber()
        {
            // MSTest creates a fresh instance for each test, so overwriting the field here does
            // not carry over into other tests.
            stackTrace = "at Production.SomeClass.Method2() in C:\\Users\\Talsavel\\Documents\\RapidTest\\RapidTest-OpenSource\\4FailingTests\\Class2.cs:line 60765";

            var failure = new FailureData(String.Empty, stackTrace, DUMMY_TEST);

            var actual = failure.LineNumber;

            // All five digits after "line " are read, giving 60765.
            Assert.AreEqual(60765, actual);
        }

        [TestMethod]
        public void ParseLineNumber_EmptyStack_ReturnsZero()
        {
            var failure = new FailureData(String.Empty, String.Empty, DUMMY_TEST);

            var actual = failure.LineNumber;

            // An empty trace yields 0 rather than an exception.
            Assert.AreEqual(0, actual);
        }

        [TestMethod]
        public void ParseFileName_DeepStackTrace_CorrectLineNumber()
        {
            var failure = new FailureData(String.Empty, stackTrace, DUMMY_TEST);

            var actual = failure.FileName;

            // The expected name is the text between " in " and ":line" in the first frame.
            Assert.AreEqual(@"C:\Users\Talsavel\Documents\RapidTest\RapidTest-OpenSource\4FailingTests\Class2.cs", actual);
        }

        [TestMethod]
        public void ParseFileName_InconclusiveTest_ReturnsEmpty()
        {
            var failure = new FailureData(String.Empty, String.Empty, DUMMY_TEST);

            var actual = failure.FileName;

            // An empty trace, which is what an inconclusive result has, gives an empty string.
            Assert.AreEqual(@"", actual);
        }

        [TestMethod]
        public void ctor_NunitStackTrace_StackTracesIsConvertedToVSFormat()
        {
            var failure = new FailureData("error", stackTrace, DUMMY_TEST);

            var expectedStackTrace = "C:\\Users\\Talsavel\\Documents\\RapidTest\\RapidTest-OpenSource\\4FailingTests\\Class2.cs(60,0) : Production.SomeClass.Method2()"
    + Environment.NewLine
    + "C:\\Users\\Talsavel\\Documents\\RapidTest\\RapidTest-OpenSource\\4FailingTests\\Class1.cs(64,0) : Production.SomeClass.Method1()"
    + Environment.NewLine
    + "C:\\Users\\Talsavel\\Documents\\RapidTest\\RapidTest-OpenSource\\4FailingTests\\Class1.cs(44,0) : DummyTests2.TestClass2.Test2()"
    + Environment.NewLine;
            Assert.AreEqual(expectedStackTrace, failure.StackTrace);
        }

        #region Helper methods
        /// <summary>
        /// Loads the XML file at the given path and returns the one test-case element whose name
        /// attribute equals testName. Single throws if there is no match or more than one.
        /// </summary>
        private XElement FindTestcaseElementInXml(string xmlName, string testName)
        {
            var doc = XDocument.Load(xmlName);

            var elem = doc.Descendants("test-case").Where(element => element.Attribute("name").Value == testName).Single();
            return elem;
        }
        #endregion
    }
}
