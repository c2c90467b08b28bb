// Part of the Visual Studio stand-in: a solution read from its .sln file, its projects read from
// their SDK-style .csproj files, and its build, done for real by dotnet build.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EnvDTE;

namespace VisualStudio
{
    internal class SolutionModel
    {
        private static readonly Regex _ProjectLine = new Regex("^Project\\(\"[^\"]*\"\\) = \"([^\"]+)\", \"([^\"]+\\.csproj)\"");
        private static readonly Regex _FailedProject = new Regex(@"error [A-Z]+\d+:.*\[(.+\.csproj)\]");
        private readonly List<ProjectModel> _projects;

        public SolutionModel(string fullName)
        {
            FullName = fullName;
            BuildState = vsBuildState.vsBuildStateNotStarted;
            string folder = Path.GetDirectoryName(fullName);
            _projects = File.ReadAllLines(fullName)
                .Select(line => _ProjectLine.Match(line))
                .Where(match => match.Success)
                .Select(match => new ProjectModel(match.Groups[1].Value, match.Groups[2].Value, Path.Combine(folder, match.Groups[2].Value.Replace('\\', '/'))))
                .ToList();
        }

        public string FullName { get; private set; }

        public IEnumerable<Project> Projects
        {
            get { return _projects.Select(project => project.Proxy).ToList(); }
        }

        public SolutionModel SolutionBuild
        {
            get { return this; }
        }

        public vsBuildState BuildState { get; private set; }

        /// <summary>The number of projects that failed to build.</summary>
        public int LastBuildInfo { get; private set; }

        public SolutionModel ActiveConfiguration
        {
            get { return this; }
        }

        public SolutionModel SolutionContexts
        {
            get { return this; }
        }

        public int Count
        {
            get { return _projects.Count; }
        }

        public SolutionContext Item(object index)
        {
            int position = Convert.ToInt32(index);
            if (position < 1 || position > _projects.Count)
                throw new ArgumentException("No solution context at " + index);
            return Duck.As<SolutionContext>(new SolutionContextModel(_projects[position - 1].UniqueName));
        }

        public ProjectItemModel FindItem(string fileName)
        {
            return _projects.Select(project => project.FindItem(fileName)).First(item => item != null);
        }

        /// <summary>
        /// This stub always blocks until dotnet build exits, whereas Visual Studio's Build returns
        /// at once unless it is told to wait for the build to finish.
        /// </summary>
        public void Build(OutputWindowPaneModel buildPane)
        {
            BuildState = vsBuildState.vsBuildStateInProgress;
            var startInfo = new ProcessStartInfo("dotnet", string.Format("build \"{0}\" -nologo -v:q", FullName))
                                {
                                    UseShellExecute = false,
                                    RedirectStandardOutput = true,
                                    WorkingDirectory = Path.GetDirectoryName(FullName)
                                };
            string output;
            int exitCode;
            using (var process = System.Diagnostics.Process.Start(startInfo))
            {
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
            }

            int failedProjects = output.Split('\n').Select(line => _FailedProject.Match(line))
                .Where(match => match.Success).Select(match => match.Groups[1].Value).Distinct().Count();
            LastBuildInfo = exitCode == 0 ? 0 : Math.Max(1, failedProjects);
            BuildState = vsBuildState.vsBuildStateDone;
            if (LastBuildInfo != 0)
                buildPane.OutputString(output);
            buildPane.OutputString(string.Format("========== Build: {0} failed ==========", LastBuildInfo) + Environment.NewLine);
        }
    }

    internal class SolutionContextModel
    {
        public SolutionContextModel(string projectName)
        {
            ProjectName = projectName;
            // ShouldBuild is fixed at true in this stub, whereas in Visual Studio it follows
            // whether the project is checked to build in the active solution configuration.
            ShouldBuild = true;
        }

        public string ProjectName { get; private set; }

        public bool ShouldBuild { get; private set; }
    }

    /// <summary>A project of the solution; its C# files are its project items.</summary>
    internal class ProjectModel
    {
        private readonly string _folder;

        public ProjectModel(string name, string uniqueName, string fullName)
        {
            Name = name;
            UniqueName = uniqueName;
            FullName = Path.GetFullPath(fullName);
            _folder = Path.GetDirectoryName(FullName);
            Proxy = Duck.As<Project>(this);

            var project = System.Xml.Linq.XDocument.Load(FullName);
            string assemblyName = ReadProperty(project, "AssemblyName") ?? Path.GetFileNameWithoutExtension(FullName);
            string outputPath = ReadProperty(project, "OutputPath") ?? Path.Combine("bin", "Debug", ReadProperty(project, "TargetFramework") ?? string.Empty);
            // Only OutputFileName and FullPath are defined, and any other name makes Item throw
            // ArgumentException, whereas a Visual Studio project exposes many more properties.
            Properties = new PropertiesModel(new Dictionary<string, object>
                                                 {
                                                     { "OutputFileName", assemblyName + ".dll" },
                                                     { "FullPath", _folder + Path.DirectorySeparatorChar }
                                                 });
            // OutputPath is the only configuration property in this stub, unlike the full set
            // Visual Studio gives.
            ConfigurationProperties = new PropertiesModel(new Dictionary<string, object> { { "OutputPath", outputPath + Path.DirectorySeparatorChar } });
        }

        public Project Proxy { get; private set; }

        public string Name { get; private set; }

        public string UniqueName { get; private set; }

        public string FullName { get; private set; }

        public PropertiesModel Properties { get; private set; }

        public PropertiesModel ConfigurationProperties { get; private set; }

        public ProjectModel ConfigurationManager
        {
            get { return this; }
        }

        public ConfigurationModel ActiveConfiguration
        {
            get { return new ConfigurationModel(ConfigurationProperties); }
        }

        /// <summary>The project's C# files, as an SDK-style project takes them, read anew.</summary>
        public IEnumerable<ProjectItem> ProjectItems
        {
            // Every .cs file under the project folder, except those under bin and obj, comes back
            // as one flat list, whereas Visual Studio's ProjectItems holds top-level items and
            // folders that have their own nested items.
            get { return SourceFiles().Select(file => new ProjectItemModel(this, file).Proxy).ToList(); }
        }

        public ProjectItemModel FindItem(string fileName)
        {
            return SourceFiles().Contains(fileName) ? new ProjectItemModel(this, fileName) : null;
        }

        private IEnumerable<string> SourceFiles()
        {
            string bin = Path.Combine(_folder, "bin") + Path.DirectorySeparatorChar;
            string obj = Path.Combine(_folder, "obj") + Path.DirectorySeparatorChar;
            return Directory.GetFiles(_folder, "*.cs", SearchOption.AllDirectories)
                .Where(file => !file.StartsWith(bin) && !file.StartsWith(obj))
                .OrderBy(file => file);
        }

        private static string ReadProperty(System.Xml.Linq.XDocument project, string name)
        {
            var element = project.Descendants().FirstOrDefault(e => e.Name.LocalName == name);
            return element == null ? null : element.Value.TrimEnd('/', '\\');
        }
    }

    internal class ConfigurationModel
    {
        public ConfigurationModel(PropertiesModel properties)
        {
            Properties = properties;
        }

        public PropertiesModel Properties { get; private set; }
    }

    internal class PropertiesModel
    {
        private readonly IDictionary<string, object> _values;

        public PropertiesModel(IDictionary<string, object> values)
        {
            _values = values;
        }

        public Property Item(object index)
        {
            object value;
            if (!_values.TryGetValue(index.ToString(), out value))
                throw new ArgumentException("No property " + index);
            return Duck.As<Property>(new PropertyModel(value));
        }
    }

    internal class PropertyModel
    {
        public PropertyModel(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }
}
