/*
 * Tests the change repository's XML round trip, the lookup of tests mapped to a changed method,
 * the descriptor's element round trip, shadow-copy path conversion, and the profiler parser's
 * missing-file error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RapidTest.Addin.CodeChanges;
using RapidTest.Addin.Descriptors;
using RapidTest.Addin.TestSelection;

namespace RapidTest.AddinTests
{
    [TestClass]
    public class CodeChangesTests
    {
        private readonly TestCaseDescriptor FIRST_TEST = new TestCaseDescriptor("Tests.dll", "DummyTests1.TestClass1", "Test1");
        private readonly TestCaseDescriptor SECOND_TEST = new TestCaseDescriptor("Tests.dll", "DummyTests1.TestClass1", "Test2");
        private readonly MethodDescriptor METHOD_ONE = new MethodDescriptor("Production.SomeClass", "Method1");

        [TestMethod]
        public void ParseChanges_SavedChanges_ReadBackEqual()
        {
            // Changes are saved into a fresh RapidTest element, and the repository reads them back
            // from its CodeChanges child.
            var saved = new ChangesRepository(null);
            saved.AddCodeChange(new MethodChange(METHOD_ONE));
            saved.AddCodeChange(new TestChange(FIRST_TEST));
            var root = new XElement("RapidTest");
            saved.AddChanges(root);

            var loaded = new ChangesRepository(null);
            loaded.ParseChanges(root.Element("CodeChanges"));

            // AreEquivalent ignores order but needs every saved change to equal one loaded back.
            CollectionAssert.AreEquivalent(saved.GetChanges().ToList(), loaded.GetChanges().ToList());
        }

        [TestMethod]
        public void GetAffectedTests_MethodChange_TestsMappedToTheMethod()
        {
            // Two tests mapped to different methods, so only one may be returned.
            var dataLayer = new DataLayer(null);
            dataLayer.UpdateTestMapping(FIRST_TEST, new List<MethodDescriptor> { METHOD_ONE });
            dataLayer.UpdateTestMapping(SECOND_TEST, new List<MethodDescriptor> { new MethodDescriptor("Production.SomeClass", "Method2") });

            // A new descriptor equal by value to METHOD_ONE is used, so the lookup must compare by
            // value, not by reference.
            var affected = new MethodChange(new MethodDescriptor("Production.SomeClass", "Method1")).GetAffectedTests(null, dataLayer);

            // AreEqual is order-sensitive and needs exactly the one test.
            CollectionAssert.AreEqual(new List<TestCaseDescriptor> { FIRST_TEST }, affected.ToList());
        }

        [TestMethod]
        public void CreatDescriptorFromElement_TestElement_EqualsTheSavedDescriptor()
        {
            // Passes only if CreateTestElement and CreatDescriptorFromElement use the same
            // attribute names.
            Assert.AreEqual(FIRST_TEST, TestCaseDescriptor.CreatDescriptorFromElement(FIRST_TEST.CreateTestElement()));
        }

        [TestMethod]
        public void ConvertShadowCopy_dllOutsideShadowCopy_ReturnSameDll()
        {
            // No __AssemblyInfo__.ini lies beside this path, so the name comes back unchanged.
            Assert.AreEqual("/home/dev/Tests/bin/Debug/Tests.dll", TestCaseDescriptor.ConvertShadowCopyToRealFile("/home/dev/Tests/bin/Debug/Tests.dll"));
        }

        [TestMethod]
        [ExpectedException(typeof(ArgumentException))]
        public void LoadData_NoProfilerFile_ThrowsArgumentException()
        {
            // A relative name that does not exist must raise ArgumentException before any XML is
            // read.
            new ProfilerParser().LoadData("NO_SUCH_FILE");
        }
    }
}
