/*
 * Contract for parsing test results from a file or an XML string, then exposing the pass and fail
 * counts and the failure details.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace RapidTest.Addin.ResultParsers
{
    internal interface IResultParser
    {
        void ParseResultFile(string fileName);

        void ParseResults(string xmlResults);

        int NumberOfFailing { get; }

        int NumberPassing { get; }

        IList<FailureData> GetFailures();
    }
}
