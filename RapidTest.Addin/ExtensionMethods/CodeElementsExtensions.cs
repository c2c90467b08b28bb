/*
 * Extension helpers over the Visual Studio code model. They recognise test methods and test
 * classes by attribute name, and they turn a test method into a TestCaseDescriptor that holds its
 * output assembly path, the full name of its class and the method name.
 */
namespace RapidTest.Addin.ExtensionMethods
{
    using EnvDTE;
    using EnvDTE80;
    using RapidTest.Addin.Descriptors;
    using RapidTest.Addin.TestSelection;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    internal static class CodeElementsExtensions
    {
        /// <summary>
        /// Attribute names are compared with default string equality, which is case-sensitive, so
        /// only these exact spellings match.
        /// </summary>
        private static IEnumerable<string> testAttributeNames = new string[] { "Test", "TestCase", "TestMethod" };
        private static IEnumerable<string> testClassAttributeNames = new string[] { "TestFixture", "TestClass" };

        public static bool HasChildren(this CodeElement2 item)
        {
            // A null Children collection and an empty one both count as having no children.
            return (item.Children != null) && (item.Children.Count > 0);
        }

        public static bool IsTestFunction(this CodeElement function)
        {
            // An element that is not a CodeFunction casts to null, which the overload below turns
            // into false.
            return IsTestFunction(function as CodeFunction);
        }

        public static bool IsTestFunction(this CodeFunction function)
        {
            if (function == null)
                return false;
            return function.Attributes.Cast<CodeAttribute>().Any<CodeAttribute>(attribute => testAttributeNames.Contains(attribute.Name));
        }

        public static string GetContainingProjectDll(this CodeFunction function)
        {
            Project project = function.ProjectItem.ContainingProject;
            return project.GetAssemblyName();
        }

        public static TestCaseDescriptor GetDescriptor(this CodeFunction function)
        {
            string testMethod = function.Name;
            // The class name is the fully qualified name of the CodeClass that encloses the
            // function.
            string className = (function.Parent as CodeClass).FullName;
            // The assembly path comes from the containing project's build settings through
            // GetAssemblyName.
            string dllFileName = GetContainingProjectDll(function);
            return new TestCaseDescriptor(dllFileName, className, testMethod);
        }

        public static bool IsTestClassAttribute(this CodeAttribute attribute)
        {
            return testClassAttributeNames.Contains(attribute.Name);
        }
    }
}
