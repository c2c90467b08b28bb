/*
 * Records that a test method itself changed. Its only affected test is that test, returned in a
 * new list on each call. It is stored as a TestChange element that wraps the test descriptor's
 * element, and reading it back expects that child to be named Test.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using EnvDTE80;
using RapidTest.Addin.Descriptors;
using RapidTest.Addin.TestSelection;

namespace RapidTest.Addin.CodeChanges
{
    /// <summary>A change inside a test method: that test has to run again.</summary>
    internal class TestChange : ICodeChange
    {
        private readonly TestCaseDescriptor _test;

        public TestChange(TestCaseDescriptor test)
        {
            _test = test;
        }

        public TestChange(XElement changeElement)
            : this(TestCaseDescriptor.CreatDescriptorFromElement(changeElement.Element("Test")))
        {
        }

        public IList<TestCaseDescriptor> GetAffectedTests(DTE2 dte, IDataLayer dataLayer)
        {
            // Neither the DTE nor the data layer is consulted.
            return new List<TestCaseDescriptor> { _test };
        }

        public XElement CreateChangeElement()
        {
            return new XElement("TestChange", _test.CreateTestElement());
        }

        public bool Equals(ICodeChange other)
        {
            var change = other as TestChange;
            // Equality rests only on the test descriptor, and only against another TestChange.
            return change != null && _test.Equals(change._test);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ICodeChange);
        }

        public override int GetHashCode()
        {
            return _test.GetHashCode();
        }

        public override string ToString()
        {
            return "Test " + _test;
        }
    }
}
