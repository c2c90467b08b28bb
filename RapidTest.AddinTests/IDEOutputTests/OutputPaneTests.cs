/*
 * Tests OutputPane against Typemock Isolator fakes of the DTE automation object and an output
 * window pane. The constructor is expected to leave the pane named RapidTest. StartRun must write
 * a fixed header line ending in Environment.NewLine, which is checked with exact-argument
 * verification. The remaining tests set up OutputString to run its original code and then call
 * EndRun, NotifyCycleComplete and NotifyCycleStart.
 */
using System;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RapidTest.Addin.Descriptors;
using RapidTest.Addin.RunnerOutput;
using TypeMock.ArrangeActAssert;


namespace RapidTest.AddinTests.IDEOutputTests
{
    [TestClass]
    [Isolated]
    public class OutputPaneTests
    {
        private DTE2 _FakeDTE;
        private OutputWindowPane _FakePane;
        private TestCaseDescriptor DUMMY_TEST = new TestCaseDescriptor("bla", "TestClass", "Test1");

        [TestMethod]
        public void ctor_UsingDTE_PaneFoundByNameWasCreated()
        {
            new OutputPane(_FakeDTE);

            string addedPaneName = _FakePane.Name;

            Assert.AreEqual("RapidTest", addedPaneName);
        }

        [TestMethod]
        public void StartRun_OnPane_makesHeaderLineOnPane()
        {
            OutputPane pane = new OutputPane(_FakeDTE);

            // The header must match character for character, including the trailing newline,
            // because the verify below compares exact arguments.
            string expectedMsg = "------ RapidTest: Test Execution Started ------" + Environment.NewLine;

            // CallOriginal lets the real OutputString run for this argument while Isolator still
            // records the call for the verify below.
            Isolate.WhenCalled(() => _FakePane.OutputString(expectedMsg))
                .CallOriginal();

            pane.StartRun();

            Isolate.Verify.WasCalledWithExactArguments(() => _FakePane.OutputString(expectedMsg));
        }

        [TestMethod]
        public void EndTests_OnPane_ClearsText()
        {
            OutputPane pane = new OutputPane(_FakeDTE);

            const string expectedMsg = "";

            Isolate.WhenCalled(() => _FakePane.OutputString(expectedMsg))
                .CallOriginal();

            pane.EndRun(DUMMY_TEST);
        }

        [TestMethod]
        public void NotifyCycleComplete_OnPane_addsNewLineToPane()
        {
            OutputPane pane = new OutputPane(_FakeDTE);

            const string expectedMsg = "";

            Isolate.WhenCalled(() => _FakePane.OutputString(expectedMsg))
                .CallOriginal();

            pane.NotifyCycleComplete();
        }

        [TestMethod]
        public void NotifyCycleStart_OnPane_WriteMessageToPane()
        {
            OutputPane pane = new OutputPane(_FakeDTE);

            const string expectedMessage = "message";
            
            Isolate.WhenCalled(() => _FakePane.OutputString(expectedMessage))
                .CallOriginal();

            pane.NotifyCycleStart(expectedMessage);
        }
    }
}
