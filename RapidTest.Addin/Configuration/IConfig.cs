/*
 * Contract for storing and reading the names of excluded test DLLs.
 */
using System.Collections.Generic;

namespace RapidTest.Addin.Configuration
{
    internal interface IConfig
    {
        void UpdateExcludeList(IList<string> excludedTestDlls);

        IList<string> ReadExcludedList();
    }
}
