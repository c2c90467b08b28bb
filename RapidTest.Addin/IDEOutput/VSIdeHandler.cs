/*
 * Sends test-run notifications to three IDE surfaces, the output pane, the error list and the
 * status bar, each built from the same DTE2 object. Run start and end go to the pane and the
 * status bar, failures go to the error list and the pane, and error reports go to the pane only.
 */
namespace RapidTest.Addin.IDEOutput
{
    using EnvDTE80;
    using RapidTest.Addin.ResultParsers;
    using System;
    using System.Collections.Generic;

    internal class VSIdeHandler : IIdeOutputHandler
    {
        private IOutputPane _OutputPane;
        private IErrorList _IdeErrors;
        private StatusBarHandler _StatusBar;

        public VSIdeHandler(DTE2 dte)
        {
            _IdeErrors = new VsErrorList(dte);
            _OutputPane = new OutputPane(dte);
            _StatusBar = new StatusBarHandler(dte);
        }


        public void RunStarted()
        {
            _OutputPane.StartRun();
            _StatusBar.StartRun();
        }

        public void RunEnded(int numberPassing, int numberOfFailing, int numberOfSkipped)
        {
            // The same three counts reach the pane and the status bar unchanged.
            _OutputPane.EndRun(numberPassing, numberOfFailing, numberOfSkipped);
            _StatusBar.EndRun(numberPassing, numberOfFailing, numberOfSkipped);
        }



        public void UpdateErrorList(IList<FailureData> failures)
        {
            // The status bar is not updated with failures; only the error list and the output pane
            // are.
            _IdeErrors.UpdateErrorList(failures);
            _OutputPane.UpdateFailures(failures);
        }

        public void ReportFailure(string errorMessage, Exception ex)
        {
            // The text is the caller's message, a colon, the exception message, then the stack
            // trace on a new line.
            string message = string.Format("{0}: {1}", errorMessage, ex.Message) + Environment.NewLine + ex.StackTrace;
            _OutputPane.WriteMessage(message);
        }
    }
}
