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

        public VSIdeHandler(DTE2 _dte)
        {
            _IdeErrors = new VsErrorList(_dte);
            _OutputPane = new OutputPane(_dte);
            _StatusBar = new StatusBarHandler(_dte);
        }


        public void RunStarted()
        {
            _OutputPane.StartRun();
            _StatusBar.StartRun();
        }

        public void RunEnded(int numberPassing, int numberOfFailing, int NumberOfSkipped)
        {
            _OutputPane.EndRun(numberPassing, numberOfFailing, NumberOfSkipped);
            _StatusBar.EndRun(numberPassing, numberOfFailing, NumberOfSkipped);
        }



        public void UpdateErrorList(IList<FailureData> failures)
        {
            _IdeErrors.UpdateErrorList(failures);
            _OutputPane.UpdateFailures(failures);
        }

        public void ReportFailure(string errorMessage, Exception ex)
        {
            string message = string.Format("{0}: {1}", errorMessage, ex.Message) + Environment.NewLine + ex.StackTrace;
            _OutputPane.WriteMessage(message);
        }
    }
}
