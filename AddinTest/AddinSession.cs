/*
 * Gives each job test a private copy of a sample solution under a unique temp folder, opened in
 * the IDE wrapper, with the add-in's logic, event handlers and command bar wired to it. Tests then
 * edit files, run commands and disconnect through it. Dispose disconnects if the session is still
 * connected, removes the per-solution data and configuration files from the shared working
 * directory, and deletes the copy.
 */
using System;
using System.IO;
using EnvDTE;
using RapidTest.Addin;
using RapidTest.Addin.AddinGui;
using RapidTest.Addin.DTEEventHandlers;
using VisualStudio;

namespace RapidTest.AddinTests.Jobs
{
    /// <summary>
    /// A sample solution copied to a folder of its own, on the Visual Studio stand-in, with the add-in's
    /// parts built as Connect.OnConnection builds them after its expiry check.
    /// </summary>
    internal class AddinSession : IDisposable
    {
        private readonly ChangeEventsHandler _changeEventsHandler;
        private readonly BuildEventsHandler _buildEventsHandler;
        private readonly SolutionEventsHandler _solutionEventsHandler;
        private readonly UserActionsEventsHandler _userActionsEventsHandler;
        /// <summary>
        /// True from construction until Disconnect, so Dispose skips a second shutdown after a test
        /// has disconnected on its own.
        /// </summary>
        private bool _connected;

        public AddinSession(string sampleName)
        {
            // The GUID segment keeps separate sessions from sharing a copy. Dispose deletes that
            // segment, which is the parent of Folder.
            Folder = Path.Combine(Path.GetTempPath(), "RapidTest.Samples", Guid.NewGuid().ToString("N"), sampleName);
            CopyFolder(Path.Combine(Utils.GetInstallDir(), "Samples", sampleName), Folder);
            SolutionName = sampleName;
            // Data and configuration files live in the shared working directory, keyed by solution
            // name, not in the copy. Leftovers from an earlier session of the same sample are
            // therefore removed before the add-in starts.
            DeleteWorkingFiles();

            DevEnv = new DevEnv(Path.Combine(Folder, sampleName + ".sln"));
            // Logic is built first because every handler takes it, and the command bar must exist
            // before the user-actions handler that receives it.
            Logic = new Logic(DevEnv.Dte);
            _changeEventsHandler = new ChangeEventsHandler(DevEnv.Dte, Logic);
            _buildEventsHandler = new BuildEventsHandler(DevEnv.Dte, Logic);
            _solutionEventsHandler = new SolutionEventsHandler(DevEnv.Dte, Logic);
            CommandBarGui = new CommandBarGui(DevEnv.Dte, DevEnv.AddIn);
            _userActionsEventsHandler = new UserActionsEventsHandler(Logic, CommandBarGui);
            _connected = true;
        }

        public string Folder { get; private set; }

        public string SolutionName { get; private set; }

        public DevEnv DevEnv { get; private set; }

        public Logic Logic { get; private set; }

        public CommandBarGui CommandBarGui { get; private set; }

        public string DataFile
        {
            // Uses the working directory and solution-name key that the add-in uses, so tests can
            // inspect or plant these files.
            get { return Path.Combine(Utils.GetWorkingPath(), SolutionName + ".data"); }
        }

        public string ConfigFile
        {
            // Matches the RapidTest.{solution}.xml name that RapidTestConfiguration builds.
            get { return Path.Combine(Utils.GetWorkingPath(), "RapidTest." + SolutionName + ".xml"); }
        }

        /// <summary>Runs one of the add-in's commands, as Connect.Exec hands it on.</summary>
        public bool RunCommand(string commandName)
        {
            bool handled = false;
            // Commands are addressed by the add-in's ProgID plus the command name, and handled
            // reports whether the command bar accepted the command.
            CommandBarGui.Exec(DevEnv.AddIn.ProgID + "." + commandName, vsCommandExecOption.vsCommandExecOptionDoDefault, ref handled);
            return handled;
        }

        /// <summary>Rewrites a line of a source file and tells the editor events about it.</summary>
        public void EditLine(string fileName, int line, string newText)
        {
            string path = Path.Combine(Folder, fileName);
            string[] lines = File.ReadAllLines(path);
            // The line argument is 1-based, and a number beyond the file's length throws.
            lines[line - 1] = newText;
            File.WriteAllLines(path, lines);
            // The file is rewritten before the IDE is told, so anything that reacts to the change
            // sees the new text.
            DevEnv.ChangeLine(fileName, line);
        }

        /// <summary>Unloads the add-in as Connect.OnDisconnection does when Visual Studio shuts down.</summary>
        public void Disconnect()
        {
            // Disposes the GUI and event handlers first, then calls Logic.Shutdown. The Disconnect
            // job test expects this sequence to store tracked changes in the data file.
            CommandBarGui.Dispose();
            _changeEventsHandler.Dispose();
            _solutionEventsHandler.Dispose();
            _buildEventsHandler.Dispose();
            _userActionsEventsHandler.Dispose();
            Logic.Shutdown();
            _connected = false;
        }

        public void Dispose()
        {
            if (_connected)
                Disconnect();
            DeleteWorkingFiles();
            Directory.Delete(Path.GetDirectoryName(Folder), true);
        }

        private void DeleteWorkingFiles()
        {
            // File.Delete raises no error when the file does not exist.
            File.Delete(DataFile);
            File.Delete(ConfigFile);
        }

        private static void CopyFolder(string source, string target)
        {
            // Copies files, then recurses into subfolders. File.Copy does not overwrite, and every
            // target here is a newly created folder.
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            foreach (string folder in Directory.GetDirectories(source))
                CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
        }
    }
}
