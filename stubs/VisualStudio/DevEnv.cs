// Stand-in for Visual Studio 2010 (devenv): the automation model (DTE2) that the add-in is handed,
// over one solution folder on disk, and the host actions that raise its events as Visual Studio
// would: open and close the solution, build it, change a line, run a command. The Build pane,
// the status bar and the error list print what they receive.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace VisualStudio
{
    public class DevEnv
    {
        private readonly SolutionModel _solution;
        private readonly BuildEventsModel _buildEvents = new BuildEventsModel();
        private readonly SolutionEventsModel _solutionEvents = new SolutionEventsModel();
        private readonly TextEditorEventsModel _textEditorEvents = new TextEditorEventsModel();
        private readonly OutputWindowPaneModel _buildPane = new OutputWindowPaneModel("Build");
        private readonly StatusBarModel _statusBar = new StatusBarModel();
        private readonly ErrorListModel _errorList = new ErrorListModel();
        private readonly CommandsModel _commands = new CommandsModel();
        private readonly CommandBarsModel _commandBars = new CommandBarsModel();

        public DevEnv(string solutionFile)
        {
            _solution = new SolutionModel(Path.GetFullPath(solutionFile));
            Dte = Duck.As<DTE2>(this, typeof(IOleServiceProvider));
            AddIn = Duck.As<AddIn>(new AddInModel());
            // Visual Studio's own service provider is the global one that the shell's helpers ask.
            Microsoft.VisualStudio.Shell.ServiceProvider.CreateFromSetSite((IOleServiceProvider)Dte);
        }

        /// <summary>What Visual Studio hands the add-in as its application object.</summary>
        public DTE2 Dte { get; private set; }

        /// <summary>What Visual Studio hands the add-in as its own instance.</summary>
        public AddIn AddIn { get; private set; }

        public string BuildPaneText
        {
            get { return _buildPane.Text; }
        }

        public string StatusBarText
        {
            get { return _statusBar.Text; }
        }

        public IList<string> ErrorListItems
        {
            get { return _errorList.Items; }
        }

        #region Host actions

        public void OpenSolution()
        {
            Console.WriteLine("Opening solution " + _solution.FullName);
            _solutionEvents.RaiseOpened();
        }

        public void CloseSolution()
        {
            Console.WriteLine("Closing solution " + _solution.FullName);
            _solutionEvents.RaiseBeforeClosing();
        }

        /// <summary>Builds the solution with dotnet build, then raises OnBuildDone; returns whether it built.</summary>
        public bool Build()
        {
            _buildPane.OutputString("------ Build started: " + Path.GetFileName(_solution.FullName) + " ------" + Environment.NewLine);
            _solution.Build(_buildPane);
            _buildEvents.RaiseBuildDone(vsBuildScope.vsBuildScopeSolution, vsBuildAction.vsBuildActionBuild);
            return _solution.LastBuildInfo == 0;
        }

        /// <summary>Raises LineChanged for a line of a source file, as typing in the editor does.</summary>
        public void ChangeLine(string fileName, int line)
        {
            string path = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(_solution.FullName), fileName));
            ProjectItemModel item = _solution.FindItem(path);
            ActiveDocument = Duck.As<Document>(new DocumentModel(item));
            TextPoint point = Duck.As<TextPoint>(new TextPointModel(item, line));
            _textEditorEvents.RaiseLineChanged(point, point, 0);
        }

        /// <summary>Runs a command by name through the add-in's IDTCommandTarget.</summary>
        public void RunCommand(IDTCommandTarget commandTarget, string commandName)
        {
            object varIn = null;
            object varOut = null;
            bool handled = false;
            commandTarget.Exec(AddInModel.PROG_ID + "." + commandName, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
            Console.WriteLine(string.Format("Command {0}: {1}", commandName, handled ? "handled" : "not handled"));
        }

        public string GetCommandCaption(string commandName)
        {
            return _commands.GetCaption(AddInModel.PROG_ID + "." + commandName);
        }

        #endregion

        #region DTE2

        public Solution Solution
        {
            get { return Duck.As<Solution>(_solution); }
        }

        public Events Events
        {
            get { return Duck.As<Events>(this); }
        }

        public BuildEvents BuildEvents
        {
            get { return Duck.As<BuildEvents>(_buildEvents); }
        }

        public SolutionEvents SolutionEvents
        {
            get { return Duck.As<SolutionEvents>(_solutionEvents); }
        }

        public TextEditorEvents get_TextEditorEvents(TextDocument textDocumentFilter)
        {
            return Duck.As<TextEditorEvents>(_textEditorEvents);
        }

        public Document ActiveDocument { get; private set; }

        public ToolWindows ToolWindows
        {
            get { return Duck.As<ToolWindows>(this); }
        }

        public OutputWindow OutputWindow
        {
            get { return Duck.As<OutputWindow>(this); }
        }

        public IEnumerable<OutputWindowPane> OutputWindowPanes
        {
            get { return new[] { Duck.As<OutputWindowPane>(_buildPane) }; }
        }

        public Commands Commands
        {
            get { return Duck.As<Commands>(_commands); }
        }

        public object CommandBars
        {
            get { return Duck.As<Microsoft.VisualStudio.CommandBars.CommandBars>(_commandBars); }
        }

        /// <summary>The shell services the add-in asks for (the status bar and the error list), and Visual Studio's activity log.</summary>
        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            object service = null;
            if (guidService == typeof(SVsStatusbar).GUID)
                service = Duck.As<IVsStatusbar>(_statusBar);
            else if (guidService == typeof(SVsErrorList).GUID || guidService == typeof(SVsTaskList).GUID)
                service = Duck.As<IVsErrorList>(_errorList, typeof(IVsTaskList));
            else if (guidService == typeof(SVsActivityLog).GUID)
                service = Duck.As<IVsActivityLog>(new ActivityLogModel());

            ppvObject = service == null ? IntPtr.Zero : Marshal.GetIUnknownForObject(service);
            return service == null ? unchecked((int)0x80004002) : 0;
        }

        #endregion
    }
}
