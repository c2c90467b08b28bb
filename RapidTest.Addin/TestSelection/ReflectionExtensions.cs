using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RapidTest.Addin.TestSelection
{
    /// <summary>
    /// Contains all the reflection helper methods.
    /// </summary>
    internal static class ReflectionExtensions
    {
        #region Constants and Fields

        /// <summary>
        /// Contains the test attribute names.
        /// </summary>
        private static readonly IEnumerable<string> TestAttributeNames = new[] { "TestAttribute", "TestCaseAttribute", "TestMethodAttribute" };

        /// <summary>
        /// Contains the text fixture attribute names.
        /// </summary>
        private static readonly IEnumerable<string> TestClassesAttributeNames = new[] { "TestFixtureAttribute", "TestClassAttribute" };

        #endregion
        #region Public Methods and Operators

        /// <summary>
        /// Determines whether the type is a test class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>True if the type is a test class, otherwise false.</returns>
        public static bool IsTestClass(this Type type)
        {
            // Attributes are matched by exact, case-sensitive type name, so any framework's
            // attribute with a listed name counts. Attributes inherited from base classes are not
            // considered.
            return type.GetCustomAttributes(false).Any(attr => TestClassesAttributeNames.Contains(attr.GetType().Name));
        }

        /// <summary>
        /// Gets the test info for all the test methods in the type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The list of test info.</returns>
        public static IList<MethodInfo> GetAllTestMethods(this Type type)
        {
            var result = new List<MethodInfo>();

            // GetMethods returns public methods only, including inherited ones. Non-public test
            // methods are never returned.
            MethodInfo[] methods = type.GetMethods();

            foreach (MethodInfo method in methods)
            {
                if (method.IsTestMethod())
                    result.Add(method);
            }

            return result;
        }

        /// <summary>
        /// Determines whether the method is a test method.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <returns>True if the method is a test method, otherwise false.</returns>
        public static bool IsTestMethod(this MethodInfo method)
        {
            // Passing false ignores attributes declared on an overridden base method, so an
            // override must carry its own test attribute.
            return method.GetCustomAttributes(false).Any(attr => TestAttributeNames.Contains(attr.GetType().Name));
        }

        #endregion
    }
}
