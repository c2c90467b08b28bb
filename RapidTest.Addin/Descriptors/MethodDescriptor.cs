/*
 * Identifies a production method by its class and method name and compares by value, so equal
 * names from different sources match as set or dictionary keys.
 */
using System;

namespace RapidTest.Addin.Descriptors
{
    /// <summary>Names one method of the code under test.</summary>
    internal class MethodDescriptor : IEquatable<MethodDescriptor>
    {
        public MethodDescriptor(string className, string methodName)
        {
            ClassName = className;
            MethodName = methodName;
        }

        public string ClassName { get; private set; }

        public string MethodName { get; private set; }

        public bool Equals(MethodDescriptor other)
        {
            // Comparison is ordinal and case-sensitive, and null never equals an instance.
            return other != null && ClassName == other.ClassName && MethodName == other.MethodName;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MethodDescriptor);
        }

        public override int GetHashCode()
        {
            // Equal descriptors always build the same joined string, so equal objects get equal
            // hashes, as Equals requires.
            return (ClassName + "." + MethodName).GetHashCode();
        }

        public override string ToString()
        {
            return ClassName + "." + MethodName;
        }
    }
}
