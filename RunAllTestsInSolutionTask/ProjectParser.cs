/*
 * Reads MSBuild project XML to decide whether a project is a test project and where its compiled
 * assembly lands for a given configuration. IsTestProject looks for a marker GUID inside any
 * ProjectTypeGuids element. GetOutputDll combines the AssemblyName element with the OutputPath of
 * the first PropertyGroup whose Condition mentions the configuration, then roots the result under
 * the project's own directory. Both public methods throw ArgumentException for a missing file and
 * let XML or lookup exceptions reach the caller.
 */
using System;
using System.Reflection;
using System.Xml.Linq;
using System.IO;
using System.Linq;

namespace RunAllTestsInSolutionTask 
{
    /// <summary>
    /// Pareses the output dlls from a project file!
    /// </summary>
    public class ProjectParser
    {
        /// <summary>
        /// Matched as a substring, so it is found wherever it sits in a semicolon-separated
        /// ProjectTypeGuids value.
        /// </summary>
        private const string TEST_TYPE_GUID = "{3AC096D0-A1C2-E12C-1390-A8335801FDAB}";

        /// <summary>
        /// Tests if a project file is a test project.
        /// </summary>
        /// <param name="projectFileName"></param>
        /// <returns></returns>
        public static bool IsTestProject(String projectFileName)
        {
            if (!File.Exists(projectFileName))
                throw new ArgumentException("Project File Doesn't Exists: "+projectFileName);

            XDocument projectXml = XDocument.Load(projectFileName);
            return IsTestProject(projectXml);
        }

        public static string GetOutputDll(string projectFileName, String configuration)
        {
            if(!File.Exists(projectFileName))
                throw new ArgumentException("Project File Doesn't Exists: "+projectFileName);

            if (String.IsNullOrEmpty(configuration))
            {
                // Lower case works because the Condition match ignores case.
                configuration = "debug";
            }

            XDocument projectXML = XDocument.Load(projectFileName);
            string dllFileName = GetoutputFileName(projectXML, configuration);
            // Example: project C:\s\A\A.csproj with OutputPath bin\Debug\ and AssemblyName A gives
            // C:\s\A\bin\Debug\A.dll; the extension is always .dll, even when the project builds
            // an exe.
            return Path.Combine(Path.GetDirectoryName(projectFileName), dllFileName);

        }

        private static bool IsTestProject(XDocument projectXml)
        {
            // Matches on local name so the MSBuild XML namespace does not have to be supplied.
            var elements = projectXml.Descendants().Where(projectType => projectType.Name.LocalName == "ProjectTypeGuids");

            foreach (XElement element in elements)
            {
                if (element.Value.Contains(TEST_TYPE_GUID))
                    return true;
            }
            return false;
        }

        private static string GetoutputFileName(XDocument projectXml, String configuration)
        {
            //Get back the DLL file name!
            var dllFileName = GetAssemblyFileName(projectXml);

            //db from the properites for a config eusally debug or Release
            var configElement = GetConfigurationPropertyGroup(projectXml, configuration);
            var outputFolder = GetOutputPathElement(configElement);
            return Path.Combine(outputFolder.Value.Replace('\\', Path.DirectorySeparatorChar),dllFileName.Value) + ".dll";
        }

        /// <summary>
        /// Single throws when there is no AssemblyName element or more than one.
        /// </summary>
        private static XElement GetAssemblyFileName(XDocument projectXml)
        {
            //Get back the DLL file name!
            return projectXml.Descendants().Where(projectType => projectType.Name.LocalName == "AssemblyName").Single();
        }

        private static XElement GetConfigurationPropertyGroup(XDocument projectXml, String configuration)
        {
            var propertGroups = projectXml.Descendants().Where(x => x.Name.LocalName == "PropertyGroup");
            // Substring test: "Debug" matches a Condition such as '$(Configuration)|$(Platform)'
            // == 'Debug|AnyCPU'; PropertyGroups without a Condition attribute are skipped.
            var configurationElemens = propertGroups.Where(x => x.Attribute("Condition") != null && x.Attribute("Condition").Value.IndexOf(configuration, StringComparison.OrdinalIgnoreCase) >= 0);
            // Takes the first matching group in document order; First throws
            // InvalidOperationException when none matches.
            return configurationElemens.First();
        }

        private static XElement GetOutputPathElement(XElement configurationElemnt)
        {
            // Searched only inside the chosen group, so an OutputPath set elsewhere is ignored;
            // throws if the group has none.
            return configurationElemnt.Descendants().
                Where(projectType => projectType.Name.LocalName == "OutputPath").First();
        }
    }
}
