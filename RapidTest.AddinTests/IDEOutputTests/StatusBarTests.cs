/*
 * Tests the status bar wrapper by faking the service provider so that the wrapper obtains a fake
 * IVsStatusbar. Each test then drives build or testing events and verifies the exact text passed
 * to SetText. The fakes are rebuilt before every test, and each swap replaces only the next
 * ServiceProvider constructed, so the wrapper must be created after CreateFakes has run.
 */
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RapidTest.Addin.IDE_Output;
using TypeMock.ArrangeActAssert;
using System;

namespace RapidTest.AddinTests.IDEOutputTests
{
    [Isolated]
    [TestClass()]
    public class StatusBarTests
    {
        private ServiceProvider _FakeServiceProvider;
        private IVsStatusbar _FakeBar;

        [TestInitialize]
        public void CreateFakes()
        {
            _FakeServiceProvider = Isolate.Fake.Instance<ServiceProvider>();
            // The swap affects only the next `new ServiceProvider`, which the tests expect to
            // happen while the wrapper is being built.
            Isolate.Swap.NextInstance<ServiceProvider>().With(_FakeServiceProvider);
            _FakeBar = Isolate.Fake.Instance<IVsStatusbar>();
            // The fake provider answers GetService with the fake bar, so the wrapper's SetText
            // calls reach an object the tests can verify.
            Isolate.WhenCalled(() => _FakeServiceProvider.GetService(default(Guid))).WillReturn(_FakeBar);
        }

        [TestMethod()]
        public void AfterBuildEvent_BuildSucceeded()
        {
        }

        [TestMethod()]
        public void DTEEvents_BuildSuceded_BlaBla()
        {
            // BuildBegin followed by BuildDone simulates a full solution build, and the
            // verification matches the whole message string exactly.
            var statusBar = new StatusbarWrapperWithoutDTEEvents();
            statusBar.DTEEvents_BuildBegin(vsBuildScope.vsBuildScopeSolution, vsBuildAction.vsBuildActionBuild);
            statusBar.DTEEvents_BuildDone(vsBuildScope.vsBuildScopeSolution, vsBuildAction.vsBuildActionBuild);

            Isolate.Verify.IsCalled(() => _FakeBar.SetText("Build succeded. RapidTest: 1 passed"));
        }

        [TestMethod()]
        public void DTEEvents_BuildFailed_purple()
        {
            var statusBar = new StatusbarWrapperWithoutDTEEvents();
            statusBar.DTEEvents_BuildBegin(vsBuildScope.vsBuildScopeSolution, vsBuildAction.vsBuildActionBuild);
            statusBar.DTEEvents_BuildDone(vsBuildScope.vsBuildScopeSolution, vsBuildAction.vsBuildActionBuild);

            Isolate.Verify.IsCalled(() => _FakeBar.SetText("Build failed. RapidTest: 1 passed, 5 failed, 0 skipped"));
        }

        [TestMethod()]
        public void TestingStarted()
        {
            var statusBar = new StatusbarWrapperWithoutDTEEvents();
            statusBar.TestingStarted();

            Isolate.Verify.IsCalled(() => _FakeBar.SetText("Testing Started..."));
        }
    }
}
