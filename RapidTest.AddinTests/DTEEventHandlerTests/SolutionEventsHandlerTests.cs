/*
 * Two tests apply the same arrange, act, assert steps to a faked DTE2's solution events:
 * BeforeClosing paired with Logic.SolutionClosed, and Opened paired with Logic.SolutionOpened.
 * Each test builds its own fakes and passes one event's subscription expression to the helper. It
 * then calls EventsHelper.BindToSolutionEvents and verifies the matching Logic call. The Typemock
 * Isolated attribute keeps the fakes of one test from leaking into the other.
 */
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RapidTest.Addin.DTEEventHandlers;
using TypeMock.ArrangeActAssert;

namespace RapidTest.AddinTests.DTEEventHandlerTests
{
    [TestClass]
    [Isolated]
    public class SolutionEventsHandlerTests
    {
        #region SolutionClosed

        // verify adding solution closed event handler to dte solution events
        [TestMethod]
        public void BindToEvents_BindToSolutionEvents_AddsSolutionClosedEventHandlerToDTE()
        {
            DTE2 fakeDTE2 = RapidTestAddinTestsHelper.CreateFakeDTE2();
            SolutionEvents fakeSolutionEvents = RapidTestAddinTestsHelper.FakeAndReturn(() => fakeDTE2.Events.SolutionEvents);
            // BeforeClosing, not Opened, is the event this test pairs with SolutionClosed.
            RapidTestAddinTestsHelper.Setup(() => fakeSolutionEvents.BeforeClosing += null);
            Logic fakeLogic = RapidTestAddinTestsHelper.CreateFakeLogic(fakeDTE2);

            EventsHelper.BindToSolutionEvents(fakeDTE2, fakeLogic);

            RapidTestAddinTestsHelper.Verify(() => fakeLogic.SolutionClosed());
        }
        #endregion
        #region SolutionOpened

        // verify adding solution opened event handler to dte solution events
        [TestMethod]
        public void BindToEvents_BindToSolutionEvents_AddsSolutionOpenedEventHandlerToDTE()
        {
            DTE2 fakeDTE2 = RapidTestAddinTestsHelper.CreateFakeDTE2();
            SolutionEvents fakeSolutionEvents = RapidTestAddinTestsHelper.FakeAndReturn(() => fakeDTE2.Events.SolutionEvents);
            // Same binding call as the closing test; only the event expression and the verified
            // Logic method differ.
            RapidTestAddinTestsHelper.Setup(() => fakeSolutionEvents.Opened += null);
            Logic fakeLogic = RapidTestAddinTestsHelper.CreateFakeLogic(fakeDTE2);

            EventsHelper.BindToSolutionEvents(fakeDTE2, fakeLogic);

            RapidTestAddinTestsHelper.Verify(() => fakeLogic.SolutionOpened());
        }

        #endregion
    }
}
