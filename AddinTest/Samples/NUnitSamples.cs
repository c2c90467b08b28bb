/*
 * Sample NUnit fixtures. RunnerSamples gives one test for each result the runner reports, and
 * ProfiledSamples calls CodeUnderTest in the ways the profiler tests check. The runner and
 * profiler tests address these methods by type and method name.
 */
using System;
using NUnit.Framework;

namespace RapidTest.AddinTests.Jobs.Samples
{
    /// <summary>NUnit tests of each outcome, that the runner tests run through RapidTest.TestRunner.</summary>
    [TestFixture]
    public class RunnerSamples
    {
        [Test]
        public void Passing()
        {
        }

        [Test]
        public void Failing()
        {
            Assert.Fail("Failing failed");
        }

        [Test, Ignore("Ignored on purpose")]
        public void Ignored()
        {
        }

        [Test]
        public void Inconclusive()
        {
            Assert.Inconclusive("Not known yet");
        }

        /// <summary>
        /// The attribute supplies an argument that the method cannot take, so NUnit reports the
        /// test as NotRunnable, under the name NotRunnable(1).
        /// </summary>
        [TestCase(1)]
        public void NotRunnable()
        {
        }
    }

    /// <summary>NUnit tests that the profiler watches, run in the order of their names.</summary>
    [TestFixture]
    public class ProfiledSamples
    {
        [Test]
        public void A_LeavesByException()
        {
            // Leaves through the exception that Fail throws.
            new CodeUnderTest().Fail();
        }

        [Test]
        public void B_CallsCodeUnderTest()
        {
            new CodeUnderTest().Twice(2);
        }

        [Test]
        public void C_CallsNestedClass()
        {
            CodeUnderTest.Nested.Name();
        }

        [Test]
        public void D_CallsNothing()
        {
        }
    }

    public class CodeUnderTest
    {
        public int Twice(int value)
        {
            return 2 * value;
        }

        public void Fail()
        {
            // Always throws, so any test calling it leaves by exception.
            throw new InvalidOperationException("fails on purpose");
        }

        public class Nested
        {
            public static string Name()
            {
                return "nested";
            }
        }
    }
}
