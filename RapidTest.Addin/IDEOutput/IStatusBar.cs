/*
 * Contract for a status bar display that is told when a test run starts and when it ends, with the
 * numbers of passing, failing and skipped tests.
 */
using System.Diagnostics.CodeAnalysis;
using EnvDTE;
using Microsoft.VisualStudio.Shell.Interop;
using RapidTest.Addin.ResultParsers;

namespace RapidTest.Addin.IDEOutput
{
    [SuppressMessage("Microsoft.Interoperability", "CA1405:ComVisibleTypeBaseTypesShouldBeComVisible", Justification = "This interface is used for inner classes and should not be accessible from unmanaged code")]
    internal interface IStatusBar
    {
        void StartRun();
        void EndRun(int numberPassing, int numberOfFailing, int numberOfSkipped);
    }
}
