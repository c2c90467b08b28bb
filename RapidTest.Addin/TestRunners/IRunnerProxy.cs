/*
 * Disposable contract that runs the given tests and returns the runner's result as a string.
 */
using System;
using System.Collections.Generic;
using RapidTest.Addin.Descriptors;
using System.Diagnostics.CodeAnalysis;

namespace RapidTest.Addin.TestRunners
{
    internal interface IRunnerProxy : IDisposable
    {
        string RunTests(IList<TestCaseDescriptor> testsNames);
    }
}
