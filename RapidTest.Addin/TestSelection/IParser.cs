/*
 * Declares a loader that fills a TestData list from a file.
 */
using System.Collections.Generic;

using System.ServiceModel;

namespace RapidTest.Addin.TestSelection
{
    interface IParser
    {
        IList<TestData> Data { get; }

        void LoadData(string fileName);
    }
}
