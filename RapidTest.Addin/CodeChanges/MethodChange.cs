/*
 * Records that a method of the code under test changed, identified by its method descriptor. The
 * affected tests come from the data layer's record of which tests ran through that method. The
 * change is stored as a MethodChange element with Class and Method attributes, and the XElement
 * constructor reads that element back.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using EnvDTE80;
using RapidTest.Addin.Descriptors;
using RapidTest.Addin.TestSelection;

namespace RapidTest.Addin.CodeChanges
{
    /// <summary>A change inside a method of the code under test.</summary>
    internal class MethodChange : ICodeChange
    {
        private readonly MethodDescriptor _method;

        public MethodChange(MethodDescriptor method)
        {
            _method = method;
        }

        /// <summary>
        /// A missing Class or Method attribute makes .Value throw.
        /// </summary>
        public MethodChange(XElement changeElement)
            : this(new MethodDescriptor(changeElement.Attribute("Class").Value, changeElement.Attribute("Method").Value))
        {
        }

        /// <summary>
        /// The DTE is not used here, so selection rests only on recorded data.
        /// </summary>
        public IList<TestCaseDescriptor> GetAffectedTests(DTE2 dte, IDataLayer dataLayer)
        {
            return dataLayer.GetTestsRunningThroughMethod(_method);
        }

        public XElement CreateChangeElement()
        {
            return new XElement("MethodChange",
                                new XAttribute("Class", _method.ClassName),
                                new XAttribute("Method", _method.MethodName));
        }

        public bool Equals(ICodeChange other)
        {
            var change = other as MethodChange;
            // A TestChange never equals a MethodChange.
            return change != null && _method.Equals(change._method);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ICodeChange);
        }

        public override int GetHashCode()
        {
            // Hashes the same descriptor that Equals compares, so hash-based collections treat
            // equal changes as one key.
            return _method.GetHashCode();
        }

        public override string ToString()
        {
            return "Method " + _method;
        }
    }
}
