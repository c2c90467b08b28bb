/*
 * Carries out each acceptance step against a single Visual Studio instance held in a static field,
 * so state persists across the steps of a scenario. OpenIDE must run before any solution, file or
 * command operation, and CloseIDE releases the instance. File and project edits go through the DTE
 * automation model and record each touched path, and RevertAllChangedFiles later restores those
 * paths with svn revert and deletes copied files. Test counts are read back from the IDE's Build
 * output pane, where the last summary starting with "=== RapidTest:" is parsed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using EnvDTE;
using Microsoft.Win32;
using NBehave.Narrator.Framework;
using EnvDTE80;

namespace RapidTest.AcceptanceTests
{
    internal static class BasicOperations
    {
        private const int VS_OPERTATION_TIMEOUT = 60;
        // for debug only
        public static string _Output;
        public static string basePath;

        private static VisualStudioWrapper _vsWrapper;

        private static List<string> _ChangedFiles = new List<string>();
        private static List<string> _FilesToDelete = new List<string>();
        private static readonly string TestText = Environment.NewLine +
            @"[Test] public void Test3() { Assert.Fail(""Test3 failed with No Reason""); }" +
            Environment.NewLine;

        /// <summary>
        /// Deletes the %AppData%\RapidTest folder recursively so each scenario starts without
        /// stored state. A failed delete is retried after a one-second pause up to ten times; after
        /// the tenth failure the method returns without throwing.
        /// </summary>
        public static void CleanPreviousData()
        {
            string appData = Environment.ExpandEnvironmentVariables(@"%AppData%\RapidTest\");
            if (!Directory.Exists(appData))
                return;

            int tries = 0;
            while (tries < 10)
            {
                try
                {
                    Directory.Delete(appData, true);
                }
                catch
                {
                    tries++;
                    Thread.Sleep(1000);
                    continue;
                }
                return;
            }
        }

        public static void OpenIDE()
        {
            _vsWrapper = new VisualStudioWrapper();

            // The COM message filter is registered on the calling thread right after the IDE is
            // launched, so later automation calls rejected by a busy IDE are retried.
            MessageFilter.Register();
        }

        public static void CloseIDE()
        {
            if(_vsWrapper==null)
                Console.WriteLine("ERROR - trying to close studio which was not opened");
            else
            {
                _vsWrapper.CloseStudio();
                _vsWrapper = null;

                MessageFilter.Revoke();
            }
        }

        public static void OpenSolution(string solutionName)
        {
            _vsWrapper.SolutionFile = Path.GetFullPath(Path.Combine(basePath, solutionName));
            _vsWrapper.OpenSolution();
        }

        public static void CloseSolution()
        {
            _vsWrapper.CloseSolution();
        }

        public static void IssueCompileCommand()
        {
            _vsWrapper.CompileSolution();
        }

        public static void DisableAddin()
        {
            // Runs the same toggle command as EnableAddin, so whether the add-in ends up disabled
            // depends on its state beforehand.
            EnableAddin();
        }

        internal static void EnableAddin()
        {
            _vsWrapper.RunCommand("RapidDisableEnable");
        }

        public static void ResetAddin()
        {
            _vsWrapper.RunCommand("RapidReset");
        }

        /// <summary>
        /// Makes the file register as edited and saved twice. The line's text, including the line
        /// break selected by SelectLine, is cleared and the file saved, then that text is
        /// reinserted at the same line and saved again. The path is not recorded for revert.
        /// </summary>
        public static void TouchMethod(string fileName, int lineNumber)
        {
            fileName = Path.GetFullPath(Path.Combine(basePath, fileName));
            Console.WriteLine(String.Format("changing file: {0} line: {1}", fileName, lineNumber));
            Document doc = _vsWrapper.OpenFileInStudio(fileName);
            
            var ts = (TextSelection) doc.Selection;
            ts.MoveToLineAndOffset(lineNumber,1);
            ts.SelectLine();
            var oldLineText = ts.Text;
            ts.Text = "";
            doc.Save(fileName);
            ts.MoveToLineAndOffset(lineNumber, 1);
            ts.Insert(oldLineText);
            doc.Save(fileName);
            doc.Close();
        }

        public static void AddNewTest(string fileName, int lineNum)
        {
            fileName = Path.GetFullPath(Path.Combine(basePath, fileName));
            Console.WriteLine(String.Format("Adding Test at: {0} line: {1}", fileName, lineNum));
            Document doc = _vsWrapper.OpenFileInStudio(fileName);
            var ts = doc.Selection as TextSelection;
            ts.MoveToLineAndOffset(lineNum, 1);
            // TestText adds a Test3 method whose body always calls Assert.Fail, wrapped in line
            // breaks, at the start of line lineNum. Close with vsSaveChangesYes saves the file
            // before closing it.
            ts.Insert(TestText, (int)vsInsertFlags.vsInsertFlagsInsertAtEnd);
            doc.Close(vsSaveChanges.vsSaveChangesYes);
            _ChangedFiles.Add(fileName);
        }

        public static void RemoveCode(string fileName, int startLine, int endLine)
        {
            fileName = Path.GetFullPath(Path.Combine(basePath, fileName));
            Console.WriteLine(String.Format("removing Test at: {0} line: {1}-{2}", fileName, startLine, endLine));
            Document doc = _vsWrapper.OpenFileInStudio(fileName);
            var ts = doc.Selection as TextSelection;
            ts.MoveToLineAndOffset(startLine, 1);
            ts.LineDown(true, endLine - startLine);
            ts.Text = "";
            doc.Close(vsSaveChanges.vsSaveChangesYes);
            _ChangedFiles.Add(fileName);
        }

        public static void AddNewFile(string fileName)
        {
            fileName = Path.GetFullPath(Path.Combine(basePath, fileName));
            Console.WriteLine("Adding file " + fileName);

            Projects projects = _vsWrapper.dte.Solution.Projects;
            // The project collection is 1-based, so Item(1) is the solution's first project. The
            // project file is recorded before it changes so the revert restores it.
            Project proj = projects.Item(1);
            _ChangedFiles.Add(proj.FullName);
            proj.ProjectItems.AddFromFileCopy(fileName);
            proj.Save("");

            // The copy's path is taken as the project's folder plus the file's name. For example,
            // C:\Sln\Proj\Proj.csproj and Extra\Foo.cs give C:\Sln\Proj\Foo.cs, which is deleted
            // after the scenario.
            string newFilePath = Path.Combine(Path.GetDirectoryName(proj.FullName), Path.GetFileName(fileName));
            _FilesToDelete.Add(newFilePath);
        }

        public static void ExcludeFile(string fileName, string projectName)
        {
            Console.WriteLine(String.Format("Removing file {0} from: {1}", fileName, projectName));
            Project proj = FindProjectByName(projectName);
            ProjectItem projItem = null;
            ProjectItems projItems = proj.ProjectItems;
            // Only the project's top-level items are compared, by exact name, and the last match
            // wins. When nothing matches, projItem stays null and Remove throws
            // NullReferenceException.
            for (int i = 1; i <= projItems.Count; i++)
            {
                if (projItems.Item(i).Name == fileName)
                    projItem = projItems.Item(i);
            }
            projItem.Remove();
            _ChangedFiles.Add(proj.FullName);
            
        }

        public static void AddNewProject(string fileName)
        {
            fileName = Path.GetFullPath(Path.Combine(basePath, fileName));
            Console.WriteLine(String.Format("Adding project {0} to: {1}", fileName, _vsWrapper.SolutionFile));
            Project project = _vsWrapper.dte.Solution.AddFromFile(fileName,false);
            _ChangedFiles.Add(_vsWrapper.SolutionFile);
        }

        public static void RemoveProject(string projectName)
        {
            Console.WriteLine(String.Format("Removing project {0} from: {1}", projectName, _vsWrapper.SolutionFile));
            Project project = FindProjectByName(projectName);
            _vsWrapper.dte.Solution.Remove(project);
            _ChangedFiles.Add(_vsWrapper.SolutionFile);
        }
        public static int GetNumberOfExecutedTests()
        {
            _Output = GetBuildOutput();
            // Returns -1 when the last build had failures. The pane text stays in _Output so a
            // failing Then step can print it.
            if (BuildFailed(_Output)) return -1;

            return GetTestNum(_Output);
        }

        public static void RevertAllChangedFiles()
        {

            foreach (string file in _ChangedFiles)
            {
              RevertFile(file);
            }
            _ChangedFiles.Clear();

            foreach (var file in _FilesToDelete)
            {
                File.Delete(file);
            }
            _FilesToDelete.Clear();
        }

        private static void RevertFile(string file)
        {
            Console.WriteLine("reverting file: " + file);
            var p = new Process();
            // svn.exe is expected under the 32-bit Program Files folder. The path is quoted so a
            // name with spaces stays one argument, and each revert finishes before the next
            // starts.
            var pInfo = new ProcessStartInfo
                            {
                                FileName =
                                    Path.Combine(
                                        Environment.GetEnvironmentVariable("ProgramFiles(x86)"),
                                        @"Subversion\bin\svn.exe"),
                                Arguments = " revert \"" + file + "\""
                            };
            p.StartInfo = pInfo;
            p.Start();
            p.WaitForExit();
        }

        private static string GetBuildOutput()
        {
            OutputWindowPane buildWindow = null;
            foreach (OutputWindowPane window in ((DTE2)_vsWrapper.dte).ToolWindows.OutputWindow.OutputWindowPanes)
            {
                if (window.Name == "Build")
                {
                    buildWindow = window;
                }
            }

            buildWindow.TextDocument.Selection.SelectAll();
            return buildWindow.TextDocument.Selection.Text;
        }

        private static bool BuildFailed(string output)
        {
            // LastBuildInfo counts the projects that failed in the last build, so any nonzero
            // value means failure. The output text is not consulted.
            return _vsWrapper.dte.Solution.SolutionBuild.LastBuildInfo != 0;
            
        }

        private static int GetTestNum(string text)
        {
            try
            {
                if (!text.Contains("=== RapidTest:"))
                {
                    return 0;
                }
                // Cutting at the last marker makes the most recent summary the one parsed, so
                // summaries from earlier builds still in the pane are ignored.
                text = text.Remove(0, text.LastIndexOf("=== RapidTest:"));

                    // Remove "=== RapidTest: "
                text = StringExtensions.RemoveFirstWord(text);
                text = StringExtensions.RemoveFirstWord(text);
                string runnedTests = StringExtensions.GetFirstWord(text);
                // runnedTests and runNum read the same word. The three integers come from the
                // first, third and fifth words after the marker's two words and are summed, so 3,
                // 2 and 1 give 6. A non-numeric word in those places yields 0 through the
                // FormatException handler.
                int runNum = int.Parse(StringExtensions.GetFirstWord(text));
                text = StringExtensions.RemoveFirstWord(text); // Remove the number
                text = StringExtensions.RemoveFirstWord(text); // Remove the "UnChanged "
                int unchangedTests = int.Parse(StringExtensions.GetFirstWord(text));
                text = StringExtensions.RemoveFirstWord(text); // Remove the number
                text = StringExtensions.RemoveFirstWord(text); // Remove the next word
                int tornDonwTests = int.Parse(StringExtensions.GetFirstWord(text));
                return runNum + unchangedTests + tornDonwTests;
            }
            catch (FormatException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Scans the 1-based project list by exact name and returns the last match, or null when
        /// none matches.
        /// </summary>
        private static Project FindProjectByName(string projectName)
        {
            Projects projects = _vsWrapper.GetProjects();
            Project projres = null;
            for (int i = 1; i <= projects.Count; i++)
            {
                if (projects.Item(i).Name == projectName)
                    projres = projects.Item(i);
            }

            return projres;
        }
    }
}
