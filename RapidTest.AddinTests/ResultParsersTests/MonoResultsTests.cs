/*
 * Tests reading Mono stack traces into a failure's file, line and clickable trace, and reading an
 * NUnit result file whose failing case is parameterized.
 */
using System;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RapidTest.Addin.Descriptors;

namespace RapidTest.Addin.ResultParsers.UnitTests
{
    [TestClass]
    [DeploymentItem(@"ResultParsersTests/RunData")]
    public class MonoResultsTests
    {
        private const string MONO_STACK_TRACE =
            "  at Production.SomeClass.Method2 () [0x00001] in /home/dev/Production/SomeClass.cs:60 \n" +
            "  at (wrapper managed-to-native) System.Reflection.RuntimeMethodInfo.InternalInvoke(System.Reflection.RuntimeMethodInfo,object,object[],System.Exception&)\n" +
            "  at System.Reflection.RuntimeMethodInfo.Invoke (System.Object obj) [0x0006a] in <c0fc151ef6804be1810587dc59149c24>:0 \n";

        [TestMethod]
        public void ctor_MonoStackTrace_FileAndLineOfTopFrame()
        {
            var failure = new FailureData("error", MONO_STACK_TRACE, new TestCaseDescriptor("bla", "bla", "bla"));

            Assert.AreEqual("/home/dev/Production/SomeClass.cs", failure.FileName);
            Assert.AreEqual(60, failure.LineNumber);
            // The top frame must become file(line,column) : method, the form Visual Studio makes
            // clickable, with column 0.
            StringAssert.StartsWith(failure.StackTrace, "/home/dev/Production/SomeClass.cs(60,0) : Production.SomeClass.Method2 ()" + Environment.NewLine);
            // Three non-empty lines, one for each of the three frames, none dropped or merged.
            Assert.AreEqual(3, failure.StackTrace.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Length);
        }

        [TestMethod]
        public void GetFailures_ParameterizedTestCase_DescriptorNamesAssemblyClassAndMethod()
        {
            var parser = new NUnitResultParser();
            // DeploymentItem copies the RunData files into the test folder, so the bare file name
            // resolves there.
            parser.ParseResultFile("GregExample.xml");

            // The expected descriptor has no arguments in its method name, so the parser must
            // strip them.
            var expected = new TestCaseDescriptor(@"D:\Greg\Calculator\Calculator.Tests\bin\Debug\Calculator.Tests.dll",
                                                  "Calculator.Tests.CalculatorTests", "Divide_ByNumbers_ReturnsQuotient");
            Assert.AreEqual(expected, parser.GetFailures().Single().TestDescriptor);
            Assert.AreEqual(2, parser.NumberPassing);
        }
    }
}
