/*
 * Reads a project's test classes and test methods from Visual Studio's code model. It walks every
 * project item, nested items too, and every code element depth-first, keeps classes carrying a
 * test-class attribute, and from them derives whether the project holds tests, which framework it
 * uses and the descriptor of each test method.
 */
namespace RapidTest.Addin.TestSelection
{
    using EnvDTE;
    using EnvDTE80;
    using log4net;
    using RapidTest.Addin.Descriptors;
    using RapidTest.Addin.ExtensionMethods;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>Finds the test classes and test methods of a project through its code model.</summary>
    internal class ProjectParser : IProjectParser
    {
        private static ILog _log = LogManager.GetLogger(typeof(ProjectParser));
        private readonly Project _project;

        public ProjectParser(Project project)
        {
            _project = project;
        }

        public string Name
        {
            get { return _project.Name; }
        }

        public bool IsTestProject()
        {
            // Any stops at the first test class found, so this does not walk the whole project
            // unless none exists.
            return GetTestClasses().Any();
        }

        public TestingFramework GetTestingFramework()
        {
            // The first TestFixture or TestClass attribute met on the first test classes decides;
            // other attributes are skipped.
            foreach (CodeClass testClass in GetTestClasses())
            {
                foreach (CodeAttribute attribute in testClass.Attributes)
                {
                    if (attribute.Name == "TestFixture")
                        return TestingFramework.Nunit;
                    if (attribute.Name == "TestClass")
                        return TestingFramework.MSTest;
                }
            }
            // Unknown when no test class carries either attribute name.
            return TestingFramework.Unknown;
        }

        public IEnumerable<TestCaseDescriptor> GetAllTests()
        {
            // Only functions that are direct members of a test class are taken; ToList runs the
            // walk once so the logged count and the result agree.
            var tests = GetTestClasses()
                .SelectMany(testClass => testClass.Members.Cast<CodeElement>())
                .OfType<CodeFunction>()
                .Where(function => function.IsTestFunction())
                .Select(function => function.GetDescriptor())
                .ToList();

            _log.Debug(string.Format("Found {0} tests in project {1}", tests.Count, Name));
            return tests;
        }

        private IEnumerable<CodeClass> GetTestClasses()
        {
            // The query is lazy, so each call walks the project's code model again.
            return GetCodeElements(_project.ProjectItems)
                .Where(element => element.Kind == vsCMElement.vsCMElementClass)
                .Cast<CodeClass>()
                .Where(codeClass => codeClass.Attributes.Cast<CodeAttribute>().Any(attribute => attribute.IsTestClassAttribute()));
        }

        private static IEnumerable<CodeElement> GetCodeElements(ProjectItems items)
        {
            // Items without sub-items may have null ProjectItems, which ends that branch.
            if (items == null)
                yield break;

            foreach (ProjectItem item in items)
            {
                // Items without a code model, such as folders or non-code files, add no elements
                // of their own but are still searched below.
                if (item.FileCodeModel != null)
                {
                    foreach (CodeElement element in item.FileCodeModel.CodeElements)
                    {
                        foreach (var descendant in GetDescendants(element))
                            yield return descendant;
                    }
                }

                // Recursing into sub-items covers folders and files nested under other files.
                foreach (var element in GetCodeElements(item.ProjectItems))
                    yield return element;
            }
        }

        private static IEnumerable<CodeElement> GetDescendants(CodeElement element)
        {
            // Each element is returned before its children, so results come in pre-order.
            yield return element;

            var parent = element as CodeElement2;
            // Elements that are not CodeElement2, or that have no children, end the branch after
            // themselves.
            if (parent == null || !parent.HasChildren())
                yield break;

            foreach (CodeElement child in parent.Children)
            {
                foreach (var descendant in GetDescendants(child))
                    yield return descendant;
            }
        }
    }
}
