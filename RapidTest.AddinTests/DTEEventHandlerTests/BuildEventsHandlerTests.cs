/*
 * Checks, with Typemock fakes, that binding a Logic object to a faked DTE2's build events leads to
 * Logic.HandleBuildFinishedEvent being invoked. The fakes are built through
 * RapidTestAddinTestsHelper before EventsHelper.BindToBuildEvents runs.
 */
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RapidTest.Addin.DTEEventHandlers;
using RapidTest.Addin.TestSelection;
using TypeMock.ArrangeActAssert;

namespace RapidTest.AddinTests.DTEEventHandlerTests
{
    [TestClass]
    [Isolated]
    public class BuildEventsHandlerTests
    {
        #region HandleBuildFinishedEvent

        // verify adding build done event handler to DTE build events
        [TestMethod]
        public void BindToEvents_BindToBuildEvents_AddsBuildDonelEventHandlerToDTE()
        {
            DTE2 fakeDTE2 = RapidTestAddinTestsHelper.CreateFakeDTE2();
            BuildEvents fakeBuildEvents = RapidTestAddinTestsHelper.FakeAndReturn(() => fakeDTE2.Events.BuildEvents);
            // The OnBuildDone subscription expression is handed to the helper before binding, and
            // the check targets the Logic method rather than the event's subscriber list.
            RapidTestAddinTestsHelper.Setup(() => fakeBuildEvents.OnBuildDone += null);
            Logic fakeLogic = RapidTestAddinTestsHelper.CreateFakeLogic(fakeDTE2);

            EventsHelper.BindToBuildEvents(fakeDTE2, fakeLogic);

            RapidTestAddinTestsHelper.Verify(() => fakeLogic.HandleBuildFinishedEvent());
        }
        #endregion
    }
}
