/*
 * Tests that constructing NUnitRunnerProxy starts the runner process. Setup swaps a fake Process
 * in for the next one created and fakes the WCF test executer, so no real process or service is
 * involved. The test reads the fake's start info to check the executable name.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RapidTest.Addin.Descriptors;
using RapidTest.Addin.TestRunners;
using RapidTest.TestRunner;
using TypeMock.ArrangeActAssert;

namespace RapidTest.Addin.TestRunnersTests
{
    [Isolated]
    [TestClass]
    public partial class NUnitProxyTests
    {
        private Process _FakeRunnerProcess;
        private ITestExecuter _FakeRunner;

        [TestInitialize]
        public void Setup()
        {
            _FakeRunnerProcess = CreateProcessFake();
            _FakeRunner = FakeWCFSetup();
        }

        private static Process CreateProcessFake()
        {
            var fakeProc = Isolate.Fake.Instance<Process>();
            // Swap.NextInstance replaces only the next Process constructed, so the proxy's runner
            // process must be the first one created after Setup.
            Isolate.Swap.NextInstance<Process>().With(fakeProc);
            return fakeProc;
        }

        [TestMethod]
        public void ctor_RunnerIsDown_CorrectServerIsStartedCorrectly()
        {
            using (new NUnitRunnerProxy())
            {
                // Only the file name's ending is checked, so the runner may be launched from any
                // directory.
                string actualProcessName = _FakeRunnerProcess.StartInfo.FileName;
                StringAssert.EndsWith(actualProcessName, "RapidTest.TestRunner.exe");
            }
        }
    }
}
