/*
 * Contract for pushing a new list of test failure data into the IDE's error list.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using RapidTest.Addin.ResultParsers;

namespace RapidTest.Addin.IDEOutput
{
    internal interface IErrorList
    {
        void UpdateErrorList(IList<FailureData> newFailures);
    }
}
