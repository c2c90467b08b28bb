using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;

namespace RunAllTestsInSolutionTask
{
    /// <summary>
    /// _SolutionPath is static and is overwritten by every GetAllProjectsFromSolution call, so
    /// calls must not overlap.
    /// </summary>
    class SolutionParser
    {
        /// <summary>
        /// The Path of the Solution we are loading.
        /// </summary>
        private static String _SolutionPath;

        /// <summary>
        /// Gets all output dlls for projects in a solution
        /// </summary>
        /// <param name="solutionFile"></param>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public static IList<string> GetAllDlls(string solutionFile, string configuration)
        {
            //Get all the project files like ProjTest1.csproj
            IList<string> projects = GetAllProjectsFromSolution(solutionFile);

            //Get the output DLL of each of those project files in the solution. like .\ProjTest1\bin\debug. ProjTest1.dll
            return GetDllsFromProjectFiles(projects,configuration);
        }

        /// <summary>
        /// Gets all dlls that are a test project.
        /// </summary>
        /// <param name="slnfileName"></param>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public static IList<string> GetAllTestDlls(string slnfileName, string configuration)
        {
            //Get all the project files like ProjTest1.csproj
            IList<string> projects = GetAllProjectsFromSolution(slnfileName);

            //Get the output DLL of each of those project files in the solution. like .\ProjTest1\bin\debug. ProjTest1.dll
            return GetTestdllsFromProjectFiles(projects, configuration);

        }

        /// <summary>
        /// Gets all dlls that are a test project excluding the passed list.
        /// </summary>
        /// <param name="slnFileName"></param>
        /// <param name="configuration"></param>
        /// <param name="excludedList"></param>
        /// <returns></returns>
        public static IList<string> GetAllTestDlls(string slnFileName, string configuration, string excludedList)
        {
            //Get all the project files like ProjTest1.csproj
            IList<string> allProjects = GetAllProjectsFromSolution(slnFileName);

            // Excluded names are separated by ';'. Empty entries are dropped and each name is
            // trimmed. For example, "Integration; Slow" excludes any project whose path contains
            // either word. A null list throws.
            string[] excludedNames = excludedList.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            // The match is a case-sensitive substring test against the full project path. A name
            // that also occurs in the solution's own folder path therefore excludes every project.
            List<string> projects = allProjects.Where((project => !excludedNames.Any(name => project.Contains(name.Trim())))).ToList<string>();

            //Get the output DLL of each of those project files in the solution. like .\ProjTest1\bin\debug. ProjTest1.dll
            return GetTestdllsFromProjectFiles(projects, configuration);
        }

        /// <summary>
        /// Loops through each line and gets ProjectTest1.csproj etc for each project and returns a list.
        /// </summary>
        /// <param name="solutionFile"></param>
        /// <returns></returns>
        private static IList<string> GetAllProjectsFromSolution(string solutionFile)
        {
            if(!File.Exists(solutionFile))
                throw new ArgumentException("Sln File Not Found:"+solutionFile);

            // GetAllProjectsFiles resolves relative project paths against this, so it must be set
            // first.
            _SolutionPath = Path.GetDirectoryName(solutionFile);
            IList<string> lines = Load(solutionFile); //Read whole solution file in

            //projects are defined with Project(" lines so we 
            //get those lines back and then return

            return GetAllProjectsFiles(lines);
        }

        /// <summary>
        /// Parse all the lines and pulls out all the projects.
        /// </summary>
        /// <param name="lines"></param>
        /// <returns></returns>
        private static IList<string> GetAllProjectsFiles(IList<string> lines)
        {
            //make a projects file with full absolute path.
            IList<string> projectsFileNames = new List<string>();

            //The projects are defined like so:
            //Project("{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}") = "ProLib", "ProLib\ProLib.csproj", "{AA9C4E46-DB29-4198-819C-890394618AE6}"
            IEnumerable<string> projectLines = lines.Where(line => line.StartsWith("Project("));

            // "ProjectSection(" lines do not match "Project(". Solution folders do match and are
            // removed by the later filter, which keeps only paths ending in ".csproj"
            // (case-sensitive).
            foreach (string line in projectLines)
            {
                // Example: the field ` "ProLib\ProLib.csproj"` becomes ProLib\ProLib.csproj after
                // trimming the space and quotes, then uses the platform separator and is joined to
                // the solution folder.
                String projectFileName = GetProjectFileFromLine(line);
                //Make full path
                projectFileName = Path.Combine(_SolutionPath, projectFileName.Trim().Trim('"').Replace('\\', Path.DirectorySeparatorChar));
                projectsFileNames.Add(projectFileName);
            }

            //some project will actualy not be projects e.g. website so filter those out.
            projectsFileNames = projectsFileNames.Where(projFile => projFile.EndsWith(".csproj")).ToList<string>();

            return projectsFileNames;
        }

        /// <summary>
        /// the project lines in the sln file look like so. we extract the
        /// ProjectTest1\ProjectTest1.csproj as this is what we use to 
        /// open the project itself
        /// Project("{2150E333-8FDC-42A3-9474-1A3956D46DE8}") = "SolutionFolder", "SolutionFolder", "{0E589D4A-E62B-4DB6-9C62-BA6567AEF619}"
        /// Project("{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}") = "ProLib", "ProLib\ProLib.csproj", "{AA9C4E46-DB29-4198-819C-890394618AE6}"
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        private static string GetProjectFileFromLine(string line)
        {
            // The path is the second comma-separated field. A project name containing a comma
            // shifts the fields, and a line with no comma throws IndexOutOfRangeException.
            string[] elements = line.Split(',');
            return elements[1];
        }

        /// <summary>
        /// Load the whole file into memory so we can parse out 
        /// project files.
        /// </summary>
        /// <param name="slnfileName"></param>
        /// <returns></returns>
        private static IList<String> Load(String slnfileName)
        {
            List<String> lines = new List<string>();
            using (StreamReader reader = new StreamReader(slnfileName))
            {
                // Lines are kept exactly as read, with no trimming, so only unindented Project(
                // lines are picked up.
                while (!reader.EndOfStream)
                {
                    String line = reader.ReadLine();
                    lines.Add(line);
                }
            }
            return lines;
        }

        /// <summary>
        /// Get the output features dll based on project files and return as absolute paths
        /// </summary>
        /// <param name="projectFileNames"></param>
        /// <returns></returns>
        private static IList<string> GetTestdllsFromProjectFiles(IList<string> projectFileNames, String configuration)
        {
            List<string> outputDllNames = new List<string>();
            foreach (String projectFileName in projectFileNames)
            {
                try
                {
                    // Each project file is loaded twice, once for the type check and once for the
                    // output path. Non-test projects never have their configuration looked up.
                    if (ProjectParser.IsTestProject(projectFileName))
                        outputDllNames.Add(ProjectParser.GetOutputDll(projectFileName, configuration));
                }
                catch
                {
                    // Logs which project and configuration failed, then rethrows, so one
                    // unparsable project aborts the whole list. The configuration shown is the raw
                    // argument, before the "debug" default is applied.
                    Console.WriteLine(String.Format("Failed to Parse Project: {0}, {1}", projectFileName,configuration));
                    throw;
                }
            }
            return outputDllNames;
        }

        /// <summary>
        /// Get the output features dll based on project files and return as absolute paths
        /// </summary>
        /// <param name="projectFileNames"></param>
        /// <returns></returns>
        private static IList<string> GetDllsFromProjectFiles(IList<string> projectFileNames,string configuration)
        {
            List<string> outputDllNames = new List<string>();
            foreach (String projectFileName in projectFileNames)
            {
                try
                {
                    // Here every .csproj must yield an output path, test project or not.
                    outputDllNames.Add(ProjectParser.GetOutputDll(projectFileName, configuration));
                }
                catch
                {
                    Console.WriteLine(String.Format("Failed to Parse Project: {0}, {1}", projectFileName,configuration));
                    throw;
                }
            }
            return outputDllNames;   
        }
    }
}
