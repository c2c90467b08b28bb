using System.Collections.Generic;
using RapidTest.Addin.Descriptors;

namespace RapidTest.Addin.TestSelection
{
    /// <summary>One test and the methods of the code under test that it ran through.</summary>
    internal class TestData
    {
        /// <summary>
        /// The methods list is stored as given. An empty list leaves the test mapped to no method.
        /// </summary>
        public TestData(TestCaseDescriptor test, IList<MethodDescriptor> methods)
        {
            Test = test;
            Methods = methods;
        }

        public TestCaseDescriptor Test { get; private set; }

        public IList<MethodDescriptor> Methods { get; private set; }
    }
}
