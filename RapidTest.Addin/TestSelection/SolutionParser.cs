/*
 * Walks the solution's projects and keeps those that are built in the active solution
 * configuration and that ProjectParser reports as test projects. From these it gathers all test
 * descriptors or picks the testing framework. GetTestProjects is the shared filter behind both
 * queries. The DTE2 object is supplied once at construction and read for the solution and its
 * build configuration.
 */
namespace RapidTest.Addin.TestSelection
{
    using EnvDTE;
    using EnvDTE80;
    using log4net;
    using RapidTest.Addin.Descriptors;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;

    internal class SolutionParser
    {
        private static ILog _log = LogManager.GetLogger(typeof(SolutionParser));
        private readonly DTE2 _applicationObject;

        public DTE2 ApplicationObject
        {
            get
            {
                return _applicationObject;
            }
        }

        public string SolutionName
        {
            get
            {
                // Reduces the solution path to its bare name, for example C:\Src\App.sln gives
                // App; here it is used only in logging.
                return Path.GetFileNameWithoutExtension(ApplicationObject.Solution.FullName);
            }
        }

        public SolutionParser(DTE2 applicationObject)
        {
            _applicationObject = applicationObject;
        }

        public IList<TestCaseDescriptor> GetAllTestsInSolution()
        {
            List<TestCaseDescriptor> tests = new List<TestCaseDescriptor>();
            IEnumerable<TestCaseDescriptor> projectTests;
            // Tests from every test project are appended in project order, without removing
            // duplicates.
            foreach (var project in GetTestProjects())
            {
                projectTests = project.GetAllTests();
                tests.AddRange(projectTests);
            }

            _log.Debug(string.Format("Found {0} Tests in solution: {1}", tests.Count, SolutionName));
            return tests;
        }

        public TestingFramework GetTestingFramework()
        {
            // The first test project whose framework is NUnit or MSTest decides the answer;
            // projects with neither are skipped, and later projects are not examined.
            foreach (var project in GetTestProjects())
            {
                if (project.GetTestingFramework() == TestingFramework.Nunit)
                    return TestingFramework.Nunit;
                if (project.GetTestingFramework() == TestingFramework.MSTest)
                    return TestingFramework.MSTest;
            }
            // Also returned when the solution has no test projects.
            return TestingFramework.Unknown;
        }


        private IList<IProjectParser> GetTestProjects()
        {

            List<IProjectParser> testProjects = new List<IProjectParser>();

            foreach (Project project in ApplicationObject.Solution.Projects)
            {
                var parser = new ProjectParser(project);
                // Projects not built in the active configuration are skipped before the
                // test-project check.
                if (IsProjectExcludedFromBuild(parser))
                {
                    continue;
                }
                if (parser.IsTestProject())
                {
                    testProjects.Add(parser);
                }
            }

            return testProjects;
        }

        private bool IsProjectExcludedFromBuild(IProjectParser project)
        {
            var contexts = ApplicationObject.Solution.SolutionBuild.ActiveConfiguration.SolutionContexts;


            // The DTE collection is 1-based, hence Item(i + 1) as i runs from 0 to Count-1.
            for (int i = 0; i < contexts.Count; i++)
            {
                // An ArgumentException from a context lookup skips that context, and the scan goes
                // on.
                try
                {
                    var item = contexts.Item(i + 1);
                    // ProjectName is a relative path such as App\App.csproj; its file name without
                    // extension, App, is compared with the parser's project name.
                    if (Path.GetFileNameWithoutExtension(item.ProjectName.Replace('\\', Path.DirectorySeparatorChar)) == project.Name)
                        return !item.ShouldBuild;
                }
                catch (ArgumentException)
                {

                }
            }
            // A project with no matching context counts as built.
            return false;
        }


    }
}
