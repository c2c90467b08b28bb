/*
 * Runs four profiled NUnit samples once for the whole class, then checks which code-under-test
 * methods the profiler attributed to each test. Class setup clears the profiler's data file, runs
 * the samples through the runner proxy, and parses the file into a list that every test reads.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RapidTest.Addin;
using RapidTest.Addin.Descriptors;
using RapidTest.Addin.TestRunners;
using RapidTest.Addin.TestSelection;
using RapidTest.AddinTests.Jobs.Samples;

namespace RapidTest.AddinTests.Jobs
{
    /// <summary>What the profiler records of sample tests that the add-in's runner runs.</summary>
    [TestClass]
    public class ProfilerTests
    {
        /// <summary>
        /// Taken from the type, so the expectations follow the class's actual full name.
        /// </summary>
        private static readonly string CODE_UNDER_TEST = typeof(CodeUnderTest).FullName;
        private static IList<TestData> _profiled;

        [ClassInitialize]
        public static void RunProfiledSamples(TestContext context)
        {
            string profilerFile = Path.Combine(Utils.GetWorkingPath(), "RapidTest.Profiler.data");
            // Clears the records of earlier runs, so only these samples are parsed.
            File.Delete(profilerFile);
            var samples = new[] { "A_LeavesByException", "B_CallsCodeUnderTest", "C_CallsNestedClass", "D_CallsNothing" }
                .Select(name => new TestCaseDescriptor(typeof(ProfiledSamples).Assembly.Location, typeof(ProfiledSamples).FullName, name))
                .ToList();
            // The using block ends the runner before the data file is parsed.
            using (var runner = new NUnitRunnerProxy())
            {
                runner.RunTests(samples);
            }

            var parser = new ProfilerParser();
            parser.LoadData(profilerFile);
            _profiled = parser.Data;
        }

        [TestMethod]
        public void Profiler_TestLeavesByException_NextTestRecordedOnItsOwn()
        {
            // B's list holds only its own calls, so A's exit by exception did not carry its calls
            // into the next record. The lists hold only CodeUnderTest methods, not the test
            // methods themselves.
            CollectionAssert.AreEquivalent(new[] { Method(CODE_UNDER_TEST, ".ctor"), Method(CODE_UNDER_TEST, "Fail") }, MethodsOf("A_LeavesByException"));
            CollectionAssert.AreEquivalent(new[] { Method(CODE_UNDER_TEST, ".ctor"), Method(CODE_UNDER_TEST, "Twice") }, MethodsOf("B_CallsCodeUnderTest"));
        }

        [TestMethod]
        public void Profiler_NestedClass_NamedAsReflectionNamesIt()
        {
            // Nested types carry a + separator, as Type.FullName writes them.
            CollectionAssert.AreEquivalent(new[] { Method(CODE_UNDER_TEST + "+Nested", "Name") }, MethodsOf("C_CallsNestedClass"));
        }

        [TestMethod]
        public void Profiler_TestCallingNothing_RecordedWithNoMethods()
        {
            // The test still gets a record, since Single in MethodsOf would throw if it had none.
            Assert.AreEqual(0, MethodsOf("D_CallsNothing").Count);
        }

        private static MethodDescriptor Method(string className, string methodName)
        {
            return new MethodDescriptor(className, methodName);
        }

        private static List<MethodDescriptor> MethodsOf(string testName)
        {
            // Single throws when no record, or more than one, matches the test name within the
            // sample assembly.
            return _profiled.Single(data => data.Test.MethodName == testName && data.Test.DllFileName == typeof(ProfiledSamples).Assembly.Location).Methods.ToList();
        }
    }
}
