/*
 * Runs a set of NUnit test cases, described by TestCaseDescriptor objects, inside NUnit test
 * domains and returns NUnit's combined result. The constructor registers the domain and project
 * services that NUnit's runner infrastructure needs, so it runs before RunTests. RunTests groups
 * the descriptors and puts each distinct assembly path into one package. It builds a single name
 * filter of Class.Method entries, then loads, runs and unloads the runner, timing each phase
 * through StopperLogger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NUnit.Core;
using NUnit.Core.Filters;
using NUnit.Util;
using log4net;
using RapidTest.Addin;
using RapidTest.Addin.Descriptors;

namespace RapidTest.TestRunner
{
    class NUnitRunner
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(NUnitRunner));
        public NUnitRunner()
        {
            ServiceManager.Services.AddService(new DomainManager());
            ServiceManager.Services.AddService(new ProjectService());
            ServiceManager.Services.InitializeServices();
        }

        public TestResult RunTests(IEnumerable<TestCaseDescriptor> tests)
        {
            var groupedTests = GroupTestsByAssembliesAndClasses(tests);
            var runner = new MultipleTestDomainRunner();
            var package = new TestPackage("RapidTest");
            var filter = new SimpleNameFilter();

            using (new StopperLogger(_log, "Adding assembly"))
            {
                foreach (var testcasegroup in groupedTests)
                {
                    // Paths are made absolute before the duplicate check, so descriptors naming
                    // the same dll by different relative paths give one package entry. Only the
                    // first descriptor is read because every descriptor in a group shares one dll,
                    // and grouping never yields an empty group.
                    if(!package.Assemblies.Contains(Path.GetFullPath(testcasegroup[0].DllFileName)))
                        package.Assemblies.Add(Path.GetFullPath(testcasegroup[0].DllFileName));
                    foreach (var t in testcasegroup)
                    {
                        // The filter holds ClassName.MethodName with no assembly part, so a
                        // matching name is selected in every loaded assembly.
                        filter.Add(string.Format("{0}.{1}", t.ClassName, t.MethodName));
                    }
                }
            }

            using (new StopperLogger(_log, "Loading runner"))
            {
                runner.Load(package);
            }

            TestResult result;
            using (new StopperLogger(_log, "running tests (1 group)"))
            {
                // NullListener discards progress events; only the returned result is used.
                result = runner.Run(new NullListener(), filter);
            }

            using (new StopperLogger(_log, "unloading"))
            {
                runner.Unload();
            }
            return result;
        }

        private IList<List<TestCaseDescriptor>> GroupTestsByAssembliesAndClasses(IEnumerable<TestCaseDescriptor> tests)
        {
            // Groups by dll, then by class within each dll, and flattens the result so that each
            // inner list shares one dll and one class. For example, A.dll with classes X and Y
            // gives two lists.
            var byDll = tests.GroupBy(test => test.DllFileName).Select(dllGroup => dllGroup.GroupBy(test => test.ClassName));
            var result = new List<List<TestCaseDescriptor>>();
            foreach (var dllGroup in byDll)
            {
                foreach (var classGroup in dllGroup)
                {
                    result.Add(classGroup.ToList());
                }
            }
            return result;
        }

        TestResult RunAllTestsInGroup(IList<TestCaseDescriptor> testGroup)
        {
            // Loads a package holding only this group's dll and runs it with the filter from
            // CreateTestFilter. testGroup must be non-empty, because its first element supplies
            // the dll path.
            var runner = new MultipleTestDomainRunner();
            var package = new TestPackage("RapidTest");
            package.Assemblies.Add(Path.GetFullPath(testGroup[0].DllFileName));

            runner.Load(package);
            var filter = CreateTestFilter(testGroup);

            var result = runner.Run(new NullListener(), filter);
            runner.Unload();
            return result;
        }

        SimpleNameFilter CreateTestFilter(IList<TestCaseDescriptor> testGroup)
        {
            var simpleNameFilter = new SimpleNameFilter();
            foreach (var test in testGroup)
            {
                simpleNameFilter.Add(string.Format("{0}.{1}",test.ClassName,test.MethodName));
            }
            return simpleNameFilter;
        }
    }
}
