/*
 * Describes one recorded code change that can list the tests it affects and can write itself as
 * XML.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using EnvDTE80;
using RapidTest.Addin.Descriptors;
using RapidTest.Addin.TestSelection;

namespace RapidTest.Addin.CodeChanges
{
    internal interface ICodeChange : IEquatable<ICodeChange>
    {
        IList<TestCaseDescriptor> GetAffectedTests(DTE2 dte, IDataLayer dataLayer);

        XElement CreateChangeElement();
    }
}
