// Stand-in for NUnit 2's NUnit.Util types that RapidTest.TestRunner uses: the service registry,
// the domain manager, a runner that loads each assembly of a package into a fresh AppDomain and
// runs the named tests there on NUnit 3, and the writer of NUnit 2's result XML.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NUnit.Core;
using NUnit.Core.Filters;

namespace NUnit.Util
{
    /// <summary>The services a runner looks up, one of each type.</summary>
    public class ServiceManager
    {
        private static readonly ServiceManager _services = new ServiceManager();
        private readonly Dictionary<Type, object> _serviceIndex = new Dictionary<Type, object>();

        public static ServiceManager Services
        {
            get { return _services; }
        }

        public void AddService(object service)
        {
            _serviceIndex[service.GetType()] = service;
        }

        /// <summary>The services here need no initialization.</summary>
        public void InitializeServices()
        {
        }

        public T GetService<T>()
        {
            return (T)_serviceIndex[typeof(T)];
        }
    }

    /// <summary>Creates the AppDomain a test assembly is loaded and run in.</summary>
    public class DomainManager
    {
        public AppDomain CreateDomain(string assemblyPath)
        {
            var setup = new AppDomainSetup
                            {
                                ApplicationBase = Path.GetDirectoryName(assemblyPath),
                                ConfigurationFile = assemblyPath + ".config"
                            };
            return AppDomain.CreateDomain("Test-" + Path.GetFileName(assemblyPath), null, setup);
        }
    }

    /// <summary>NUnit 2's service for .nunit project files; RapidTest names assemblies directly.</summary>
    public class ProjectService
    {
    }

    /// <summary>Loads each assembly of a package into its own AppDomain and runs the filtered tests there.</summary>
    public class MultipleTestDomainRunner
    {
        private readonly Dictionary<string, AppDomain> _domains = new Dictionary<string, AppDomain>();
        private string _packageName;

        /// <summary>
        /// Returns nothing, while NUnit 2's runners report from Load with a bool whether the
        /// package loaded.
        /// </summary>
        public void Load(TestPackage package)
        {
            var domainManager = ServiceManager.Services.GetService<DomainManager>();
            _packageName = package.Name;
            foreach (string assembly in package.Assemblies)
            {
                _domains[assembly] = domainManager.CreateDomain(assembly);
            }
        }

        /// <summary>
        /// The listener is never used, so nothing hears of progress, unlike NUnit 2's Run, which
        /// reports each test's start and finish to it.
        /// </summary>
        public TestResult Run(NullListener listener, SimpleNameFilter filter)
        {
            var result = new TestResult("Project", _packageName);
            foreach (var domain in _domains)
            {
                var runner = (RemoteTestRunner)domain.Value.CreateInstanceFromAndUnwrap(
                    typeof(RemoteTestRunner).Assembly.Location, typeof(RemoteTestRunner).FullName);
                var assemblyResult = runner.Run(domain.Key, filter.Names);
                result.Results.Add(assemblyResult);
                result.Time += assemblyResult.Time;
            }
            if (result.TestCases.Any(testCase => RemoteTestRunner.IsFailure(testCase.ResultState)))
                result.ResultState = "Failure";
            return result;
        }

        public void Unload()
        {
            foreach (var domain in _domains.Values)
            {
                AppDomain.Unload(domain);
            }
            _domains.Clear();
        }
    }

    /// <summary>Writes a run's results in NUnit 2's XML format.</summary>
    public class XmlResultWriter
    {
        private readonly TextWriter _writer;

        public XmlResultWriter(TextWriter writer)
        {
            _writer = writer;
        }

        /// <summary>
        /// Writes no environment or culture-info elements, which NUnit 2's writer puts under
        /// test-results.
        /// </summary>
        public void SaveTestResult(TestResult result)
        {
            var testCases = result.TestCases.ToList();
            var root = new XElement("test-results",
                                    new XAttribute("name", result.Name),
                                    new XAttribute("total", testCases.Count(testCase => testCase.Executed)),
                                    new XAttribute("errors", Count(testCases, "Error")),
                                    new XAttribute("failures", Count(testCases, "Failure")),
                                    new XAttribute("not-run", testCases.Count(testCase => !testCase.Executed)),
                                    new XAttribute("inconclusive", Count(testCases, "Inconclusive")),
                                    new XAttribute("ignored", Count(testCases, "Ignored")),
                                    new XAttribute("skipped", Count(testCases, "Skipped")),
                                    new XAttribute("invalid", Count(testCases, "NotRunnable")),
                                    new XAttribute("date", DateTime.Now.ToString("yyyy-MM-dd")),
                                    new XAttribute("time", DateTime.Now.ToString("HH:mm:ss")),
                                    CreateElement(result));
            new XDocument(root).Save(_writer);
        }

        private static int Count(IEnumerable<TestResult> testCases, string resultState)
        {
            return testCases.Count(testCase => testCase.ResultState == resultState);
        }

        private static XElement CreateElement(TestResult result)
        {
            XElement element;
            if (result.SuiteType != null)
            {
                element = new XElement("test-suite", new XAttribute("type", result.SuiteType), new XAttribute("name", result.Name));
            }
            else
            {
                element = new XElement("test-case", new XAttribute("name", result.Name));
            }

            element.Add(new XAttribute("executed", result.Executed ? "True" : "False"),
                        new XAttribute("result", result.ResultState));
            if (result.Executed)
            {
                element.Add(new XAttribute("success", result.IsSuccess ? "True" : "False"),
                            new XAttribute("time", result.Time.ToString("0.000", CultureInfo.InvariantCulture)),
                            new XAttribute("asserts", result.AssertCount));
            }

            if (result.SuiteType != null)
            {
                element.Add(new XElement("results", result.Results.Select(child => CreateElement(child))));
            }
            else if (RemoteTestRunner.IsFailure(result.ResultState) && result.ResultState != "NotRunnable")
            {
                element.Add(new XElement("failure",
                                         new XElement("message", new XCData(result.Message)),
                                         new XElement("stack-trace", new XCData(result.StackTrace))));
            }
            else if (!result.IsSuccess)
            {
                element.Add(new XElement("reason", new XElement("message", new XCData(result.Message))));
            }
            return element;
        }
    }
}
