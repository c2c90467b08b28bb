/*
 * Tests how VsErrorList merges successive error reports into Visual Studio error-list tasks. Fakes
 * replace the next ServiceProvider and ErrorListProvider constructed. Each Tasks.Add call is
 * intercepted to count additions and to capture the most recently added ErrorTask, and the tests
 * then check that task's Text.
 */
using System;
using System.Linq;
using System.ServiceModel;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RapidTest.Addin.Configuration;
using RapidTest.Addin.Descriptors;
using RapidTest.Addin.Exceptions;
using RapidTest.Addin.IDE_Output;
using RapidTest.Addin.ResultParsers;
using RapidTest.Addin.ServiceContracts;
using TypeMock.ArrangeActAssert;

namespace RapidTest.Addin.IDEOutputTests
{
    [TestClass]
    [Isolated]
    public class VsErrorListTests
    {
        /// <summary>
        /// The swaps must be arranged before VsErrorList is constructed, because each swap replaces
        /// only the next instance of its type. The method returns the provider fake so that tests
        /// can intercept its Tasks collection.
        /// </summary>
        private static ErrorListProvider InitializeFakes()
        {
            var fakeServiceProvider = Isolate.Fake.Instance<ServiceProvider>();
            Isolate.Swap.NextInstance<ServiceProvider>().With(fakeServiceProvider);
            var fakeErrorListProvider = Isolate.Fake.Instance<ErrorListProvider>();
            Isolate.Swap.NextInstance<ErrorListProvider>().With(fakeErrorListProvider);

            return fakeErrorListProvider;
        }

        /// <summary>
        /// Builds a failure whose stack trace has one frame in the "at Method() in path:line N"
        /// form.
        /// </summary>
        private static FailureData CreateFailureData()
        {
            var testCase = new TestCaseDescriptor("bla", "bla", "bla");
            string message = "Stam Message";
            string stackTrace = "at DummyTests3.TestClass1.Test2() in C:\\Users\\Talsavel\\Documents\\RapidTest\\RapidTest-OpenSource\\1FailingTest\\Class1.cs:line 16";
            var failure = new FailureData(message, stackTrace, testCase);
            return failure;
        }

        [TestMethod]
        public void IDEException_NonHaltErrorAfterHaltHasOccured_DontHaltErrorsSwallowed()
        {
            var fakeErrorListProvider = InitializeFakes();
            var counter = 0;

            var vsErrl = new VsErrorList();
            var error = new ErrorTask();
            // Each Add increments counter and replaces error with the added task, so later
            // assertions see only the most recent task; returning 0 satisfies Add's int result.
            Isolate.WhenCalled(() => fakeErrorListProvider.Tasks.Add(null)).DoInstead(ctx => { counter++; error = (ErrorTask)ctx.Parameters[0]; return 0; });

            Assert.AreEqual(0, counter);

            vsErrl.NewErrorInformation(new IdeErrorData("There was a strong gust of wind"));

            // The first report adds exactly one task.
            Assert.AreEqual(1, counter);
            
            vsErrl.NewErrorInformation(new IdeErrorData("Build failed, cannot run tests"));

            vsErrl.NewErrorInformation(new IdeErrorData("Another gust of wind"));

            // The build-failed message is missing from the final text, while the messages before
            // and after it are joined with ", ".
            Assert.AreEqual("There was a strong gust of wind, Another gust of wind", error.Text);
        }

        [TestMethod]
        public void IDEException_NonHaltErrorAfterAnotherNonHaltErrorHasOccured_ConcatenatesErrors()
        {
            var fakeErrorListProvider = InitializeFakes();
            var counter = 0;
            var error = new ErrorTask();
            Isolate.WhenCalled(() => fakeErrorListProvider.Tasks.Add(null)).DoInstead(ctx => { counter++; error = (ErrorTask)ctx.Parameters[0]; return 0; });

            var vsErrl = new VsErrorList();
            Assert.AreEqual(0, counter);

            vsErrl.NewErrorInformation(new IdeErrorData("Lightning strikes thrice"));

            Assert.AreEqual(1, counter);
            
            vsErrl.NewErrorInformation(new IdeErrorData("It's the wrath of the gods"));

            vsErrl.NewErrorInformation(new IdeErrorData("Jupiter fells a thunderbolt"));

            // Three non-halting reports end up as one text that holds every message in arrival
            // order, separated by ", ".
            Assert.AreEqual("Lightning strikes thrice, It's the wrath of the gods, Jupiter fells a thunderbolt", error.Text);
        }
    }
}
