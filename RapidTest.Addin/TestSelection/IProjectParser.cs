/*
 * Declares a per-project inspector that reports the project's name, its tests, whether it is a
 * test project, and its testing framework.
 */
using System.Collections.Generic;
using RapidTest.Addin.Descriptors;
using System.Xml.XPath;

namespace RapidTest.Addin.TestSelection
{
    interface IProjectParser
    {
        string Name { get; }

        IEnumerable<TestCaseDescriptor> GetAllTests();

        bool IsTestProject();

        TestingFramework GetTestingFramework();
    }

    enum TestingFramework
    {
        Nunit,
        MSTest,
        Unknown,
    }
}
