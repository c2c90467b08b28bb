/*
 * Contract for an output pane that is told when a test run starts and when it ends, with pass,
 * fail and skip counts at the end, and that can show failure data or free-text messages.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using EnvDTE80;
using RapidTest.Addin.ResultParsers;

namespace RapidTest.Addin.IDEOutput
{
    [SuppressMessage("Microsoft.Interoperability", "CA1405:ComVisibleTypeBaseTypesShouldBeComVisible", Justification = "This interface is used for inner classes and should not be accessible from unmanaged code")]
    internal interface IOutputPane
    {
        void StartRun();

        void EndRun(int numberPassing, int numberOfFailing, int numberOfSkipped);

        void UpdateFailures(IList<FailureData> failures);

        void WriteMessage(string message);
    }
}
