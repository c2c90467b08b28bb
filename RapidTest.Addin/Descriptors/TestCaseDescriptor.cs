/*
 * Identifies a test by dll path, class and method, compares by those three values, and turns into
 * and back from a Test XML element with Assembly, Class and Method attributes. It also maps a dll
 * loaded from a shadow-copy folder back to the file it was copied from.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace RapidTest.Addin.Descriptors
{
    /// <summary>Names one test: the dll it is built into, its class and its method.</summary>
    [DataContract]
    public class TestCaseDescriptor : IEquatable<TestCaseDescriptor>
    {
        /// <summary>
        /// The info file is looked for in the same folder as the dll.
        /// </summary>
        private const string SHADOW_COPY_INFO_FILE = "__AssemblyInfo__.ini";
        private const string URL_KEY = "URL=";

        public TestCaseDescriptor(string dllFileName, string className, string methodName)
        {
            DllFileName = dllFileName;
            ClassName = className;
            MethodName = methodName;
        }

        [DataMember]
        public string DllFileName { get; private set; }

        [DataMember]
        public string ClassName { get; private set; }

        [DataMember]
        public string MethodName { get; private set; }

        public XElement CreateTestElement()
        {
            // The attribute names here must match those CreatDescriptorFromElement reads, or a
            // saved test cannot be read back.
            return new XElement("Test",
                                new XAttribute("Assembly", DllFileName),
                                new XAttribute("Class", ClassName),
                                new XAttribute("Method", MethodName));
        }

        public static TestCaseDescriptor CreatDescriptorFromElement(XElement element)
        {
            // A missing attribute gives null from Attribute, and reading its Value then throws a
            // NullReferenceException.
            return new TestCaseDescriptor(element.Attribute("Assembly").Value,
                                          element.Attribute("Class").Value,
                                          element.Attribute("Method").Value);
        }

        /// <summary>
        /// A dll loaded from a shadow-copy folder is named after the original file
        /// that the __AssemblyInfo__.ini beside it points at; any other dll stays as it is.
        /// </summary>
        public static string ConvertShadowCopyToRealFile(string dllFileName)
        {
            // For a bare file name GetDirectoryName gives an empty string, so the info file is
            // then looked for in the current directory.
            string infoFile = Path.Combine(Path.GetDirectoryName(dllFileName), SHADOW_COPY_INFO_FILE);
            if (!File.Exists(infoFile))
                return dllFileName;

            // First throws InvalidOperationException when no line starts with URL=; the value
            // after the key is taken as a URI.
            string url = File.ReadAllLines(infoFile).First(line => line.StartsWith(URL_KEY)).Substring(URL_KEY.Length);
            // LocalPath turns a file URI into a plain local path with the platform's separators.
            return new Uri(url).LocalPath;
        }

        public bool Equals(TestCaseDescriptor other)
        {
            // All three parts are compared ordinally, so paths differing only in case are
            // different tests.
            return other != null
                   && DllFileName == other.DllFileName
                   && ClassName == other.ClassName
                   && MethodName == other.MethodName;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TestCaseDescriptor);
        }

        public override int GetHashCode()
        {
            // Built from the same three values Equals compares, so equal descriptors hash alike.
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0},{1},{2}", DllFileName, ClassName, MethodName);
        }
    }
}
