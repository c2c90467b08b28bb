/*
 * Tests TestCaseDescriptor. ToString joins assembly, class and test name with commas, and
 * ConvertShadowCopyToRealFile maps a DLL in a shadow-copy folder back to a path found from the ini
 * file deployed next to it. Two further tests are ignored and have empty bodies.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RapidTest.Addin.Descriptors;
using System;

namespace RapidTest.TestRunnerUnitTests
{
    [TestClass]
    public class TestCaseDescriptorTests
    {
        public TestCaseDescriptorTests()
        {
        }

        [TestMethod]
        public void ToString_ValidDescriptor_ParseToCorectFormat()
        {
            var testCaseDescriptor = new TestCaseDescriptor(@"Test.dll", @"namespace.class", @"test");

            var actual = testCaseDescriptor.ToString();

            // The parts are joined with commas and no spaces, in the order assembly, class, test.
            var expected = @"Test.dll,namespace.class,test";
            Assert.AreEqual(expected, actual);
        }

        [TestMethod]
        [DeploymentItem(@"Files/__AssemblyInfo__.ini", "ShadowCopyCache")] // assembly info
        [DeploymentItem(@"Files/1PassingTest.dll", "ShadowCopyCache")] // utility dll
        public void ConvertShadowCopy_dllInShaodwLocation_ReturnFileFromIni()
        {
            var utilityCrapPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            // Both deployment items land in a ShadowCopyCache folder under the deployment
            // directory, and the full path of that DLL is what the conversion receives.
            var shadowDLL = System.IO.Path.GetFullPath(@"ShadowCopyCache/1PassingTest.dll");

            var realLife = TestCaseDescriptor.ConvertShadowCopyToRealFile(shadowDLL);

            // The result must be the build-output path, not the ShadowCopyCache location that was
            // passed in.
            Assert.AreEqual(@"C:\My Files\Projects\RapidTest\DummyProjects\1PassingTest\bin\Debug\1PassingTest.dll", realLife);
        }

        [TestMethod]
        [Ignore]
        public void ConvertShadowCopy_dllInRegularLocation_ReturnSameDll()
        {
        }

        [TestMethod]
        [Ignore]
        public void ctor_GivenSimplexml_ParsedCrrectly()
        {
        }
    }
}
