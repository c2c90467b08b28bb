/*
 * Checks how the task finds test projects and their output dlls in the example solution, skips
 * excluded projects and rejects a missing solution file.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace RunAllTestsInSolutionTask.Tests
{
    /// <summary>How the tasks find the test dlls of a solution.</summary>
    [TestClass]
    public class ParsersTests
    {
        /// <summary>
        /// The example folder comes from AssemblyMetadata with key ExampleFolder; Single throws if
        /// there is none or more than one.
        /// </summary>
        private static readonly string SAMPLE = Path.Combine(typeof(ParsersTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .Single(attribute => attribute.Key == "ExampleFolder").Value, "Library");

        [TestMethod]
        public void IsTestProject_TestAndProductionProjects_OnlyTheTestProjectTypeIsATest()
        {
            // The test project and the production project of the same solution must be told apart.
            Assert.IsTrue(ProjectParser.IsTestProject(Path.Combine(SAMPLE, "Library.UnitTests/Library.UnitTests.csproj")));
            Assert.IsFalse(ProjectParser.IsTestProject(Path.Combine(SAMPLE, "Library/Library.csproj")));
        }

        [TestMethod]
        public void GetAllTestDlls_ExcludedProject_LeftOut()
        {
            // The last argument names a project to exclude, so only the unit test dll may be
            // returned.
            var dlls = SolutionParser.GetAllTestDlls(Path.Combine(SAMPLE, "Library.sln"), "Debug", "Library.IntegrationTests");

            CollectionAssert.AreEqual(new[] { Path.Combine(SAMPLE, "Library.UnitTests/bin/Debug/Library.UnitTests.dll") }, dlls.ToList());
        }

        [TestMethod]
        public void GetOutputDll_ReleaseConfiguration_ReleaseOutputPath()
        {
            // The output path must follow the configuration asked for, here bin/Release.
            string dll = ProjectParser.GetOutputDll(Path.Combine(SAMPLE, "Library.UnitTests/Library.UnitTests.csproj"), "Release");

            Assert.AreEqual(Path.Combine(SAMPLE, "Library.UnitTests/bin/Release/Library.UnitTests.dll"), dll);
        }

        [TestMethod]
        [ExpectedException(typeof(ArgumentException))]
        public void GetAllTestDlls_MissingSolutionFile_ThrowsArgumentException()
        {
            // A solution path that does not exist must raise ArgumentException.
            SolutionParser.GetAllTestDlls(Path.Combine(SAMPLE, "Missing.sln"), "Debug");
        }
    }
}
