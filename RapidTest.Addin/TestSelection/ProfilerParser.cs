using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using log4net;
using RapidTest.Addin.Descriptors;

namespace RapidTest.Addin.TestSelection
{
    /// <summary>
    /// Reads what the profiler wrote: a Test element for each test run, holding a Method element
    /// for each method of the code under test that the test ran through.
    /// </summary>
    internal class ProfilerParser : IParser
    {
        private static ILog _log = LogManager.GetLogger(typeof(ProfilerParser));

        public IList<TestData> Data { get; private set; }

        public void LoadData(string fileName)
        {
            // A missing file throws ArgumentException, the same type DataLayer uses for a missing
            // data file.
            if (!File.Exists(fileName))
            {
                throw new ArgumentException("Profiler data file was not found: " + fileName);
            }

            XDocument doc = XDocument.Load(fileName);
            // Only Test elements directly under the root are read. A missing attribute throws
            // NullReferenceException from .Value.
            Data = doc.Root.Elements("Test").Select(test => CreateTestData(test)).ToList();
            _log.Debug(string.Format("Profiler mapped {0} tests", Data.Count));
        }

        private static TestData CreateTestData(XElement testElement)
        {
            // The assembly path is converted from the shadow copy, so the descriptor names the
            // real file.
            var test = new TestCaseDescriptor(
                TestCaseDescriptor.ConvertShadowCopyToRealFile(testElement.Attribute("Assembly").Value),
                testElement.Attribute("Class").Value,
                testElement.Attribute("Method").Value);

            var methods = testElement.Elements("Method")
                .Select(method => new MethodDescriptor(method.Attribute("Class").Value, method.Attribute("Name").Value))
                .ToList();

            return new TestData(test, methods);
        }
    }
}
