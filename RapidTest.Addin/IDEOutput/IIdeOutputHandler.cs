/*
 * Contract for reporting a test run to the IDE: its start, its end with pass, fail and skip
 * counts, its failure lists, and errors with their exceptions.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using RapidTest.Addin.ResultParsers;

namespace RapidTest.Addin.IDEOutput
{
    internal interface IIdeOutputHandler
    {
        void RunStarted();

        void RunEnded(int numberPassing, int numberOfFailing, int numberOfSkipped);

        void UpdateErrorList(IList<FailureData> failures);

        void ReportFailure(string errorMessage, Exception ex);
    }
}
