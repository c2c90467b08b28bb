// Part of the Visual Studio stand-in: the events the add-in subscribes to, the Build output pane,
// the status bar and the error list (each prints what it receives), Visual Studio's activity log,
// the commands and the "Test" command bar, and the add-in's own AddIn object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EnvDTE;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudio
{
    internal class BuildEventsModel
    {
        public event _dispBuildEvents_OnBuildDoneEventHandler OnBuildDone;

        public void RaiseBuildDone(vsBuildScope scope, vsBuildAction action)
        {
            if (OnBuildDone != null)
                OnBuildDone(scope, action);
        }
    }

    internal class SolutionEventsModel
    {
        public event _dispSolutionEvents_OpenedEventHandler Opened;

        public event _dispSolutionEvents_BeforeClosingEventHandler BeforeClosing;

        public void RaiseOpened()
        {
            if (Opened != null)
                Opened();
        }

        public void RaiseBeforeClosing()
        {
            if (BeforeClosing != null)
                BeforeClosing();
        }
    }

    internal class TextEditorEventsModel
    {
        public event _dispTextEditorEvents_LineChangedEventHandler LineChanged;

        public void RaiseLineChanged(TextPoint startPoint, TextPoint endPoint, int hint)
        {
            if (LineChanged != null)
                LineChanged(startPoint, endPoint, hint);
        }
    }

    internal class OutputWindowPaneModel
    {
        private readonly StringBuilder _text = new StringBuilder();

        public OutputWindowPaneModel(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public string Text
        {
            get { return _text.ToString(); }
        }

        public void OutputString(string text)
        {
            _text.Append(text);
            Console.Write(text);
        }
    }

    internal class StatusBarModel
    {
        public string Text { get; private set; }

        public int SetText(string text)
        {
            Text = text;
            Console.WriteLine("[Status bar] " + text);
            return 0;
        }
    }

    /// <summary>The error list: shows the tasks of the task providers registered with it.</summary>
    internal class ErrorListModel
    {
        private readonly Dictionary<uint, IVsTaskProvider> _providers = new Dictionary<uint, IVsTaskProvider>();
        private uint _lastCookie;

        public ErrorListModel()
        {
            Items = new List<string>();
        }

        public IList<string> Items { get; private set; }

        public int RegisterTaskProvider(IVsTaskProvider provider, out uint cookie)
        {
            cookie = ++_lastCookie;
            _providers[cookie] = provider;
            return 0;
        }

        public int UnregisterTaskProvider(uint cookie)
        {
            _providers.Remove(cookie);
            return 0;
        }

        /// <summary>
        /// The cookie is ignored: every registered provider is enumerated again and the list
        /// replaced, while Visual Studio refreshes only the provider with that cookie.
        /// </summary>
        public int RefreshTasks(uint cookie)
        {
            Items.Clear();
            foreach (var provider in _providers.Values)
            {
                IVsEnumTaskItems tasks;
                provider.EnumTaskItems(out tasks);
                var task = new IVsTaskItem[1];
                var fetched = new uint[1];
                while (tasks.Next(1, task, fetched) == 0 && fetched[0] == 1)
                    Items.Add(Describe(task[0]));
            }
            foreach (var item in Items)
                Console.WriteLine("[Error list] " + item);
            return 0;
        }

        private static string Describe(IVsTaskItem task)
        {
            string text, document;
            int line;
            task.get_Text(out text);
            task.Document(out document);
            task.Line(out line);
            return string.Format("{0}({1}): {2}", document, line + 1, text);
        }
    }

    /// <summary>Visual Studio's activity log, where the shell's helpers note what they do.</summary>
    internal class ActivityLogModel
    {
        /// <summary>
        /// Records nothing and returns S_OK, while Visual Studio writes entries to its activity log
        /// file when started with /log.
        /// </summary>
        public int LogEntry(uint entryType, string source, string description)
        {
            return 0;
        }
    }

    internal class CommandsModel
    {
        private readonly List<CommandModel> _commands = new List<CommandModel>();

        /// <summary>
        /// The id is ignored and index is matched only against full command names, while Visual
        /// Studio also accepts a command GUID string with this id.
        /// </summary>
        public Command Item(object index, int id)
        {
            var command = _commands.FirstOrDefault(c => c.Name == index.ToString());
            if (command == null)
                throw new ArgumentException("No command " + index);
            return Duck.As<Command>(command);
        }

        /// <summary>
        /// Only name is used, and adding a name twice gives a second command, while Visual Studio
        /// throws an ArgumentException for a command that exists.
        /// </summary>
        public Command AddNamedCommand(AddIn addInInstance, string name, string buttonText, string tooltip, bool msoButton, int bitmap, ref object[] contextUIGuids, int disabledFlags)
        {
            var command = new CommandModel(this, addInInstance.ProgID + "." + name);
            _commands.Add(command);
            return Duck.As<Command>(command);
        }

        public void Remove(CommandModel command)
        {
            _commands.Remove(command);
        }

        public string GetCaption(string name)
        {
            var command = _commands.FirstOrDefault(c => c.Name == name);
            return command == null || command.Button == null ? null : command.Button.Caption;
        }
    }

    internal class CommandModel
    {
        private readonly CommandsModel _commands;

        public CommandModel(CommandsModel commands, string name)
        {
            _commands = commands;
            Name = name;
        }

        public string Name { get; private set; }

        public CommandBarControlModel Button { get; private set; }

        /// <summary>
        /// The button gets no caption, where Visual Studio gives it the command's button text, so
        /// GetCaption returns null until the add-in sets Caption.
        /// </summary>
        public object AddControl(object owner, int position)
        {
            var bar = (CommandBarModel)Duck.TargetOf(owner);
            Button = new CommandBarControlModel(bar);
            bar.Buttons.Insert(position - 1, Button);
            return Duck.As<CommandBarButton>(Button);
        }

        public void Delete()
        {
            if (Button != null)
                Button.Bar.Buttons.Remove(Button);
            _commands.Remove(this);
        }
    }

    internal class CommandBarsModel
    {
        private readonly CommandBarModel _testBar = new CommandBarModel("Test");

        public CommandBar get_Item(object index)
        {
            if (index.ToString() != _testBar.Name)
                throw new ArgumentException("No command bar " + index);
            return Duck.As<CommandBar>(_testBar);
        }
    }

    internal class CommandBarModel
    {
        public CommandBarModel(string name)
        {
            Name = name;
            Buttons = new List<CommandBarControlModel>();
        }

        public string Name { get; private set; }

        public List<CommandBarControlModel> Buttons { get; private set; }

        public CommandBarModel Controls
        {
            get { return this; }
        }

        public int Count
        {
            get { return Buttons.Count; }
        }

        public CommandBarControl get_Item(object index)
        {
            return Duck.As<CommandBarControl>(Buttons[Convert.ToInt32(index) - 1]);
        }
    }

    internal class CommandBarControlModel
    {
        public CommandBarControlModel(CommandBarModel bar)
        {
            Bar = bar;
        }

        public CommandBarModel Bar { get; private set; }

        public string Caption { get; set; }

        public bool BeginGroup { get; set; }
    }

    /// <summary>The add-in's own instance, as Visual Studio registers it.</summary>
    internal class AddInModel
    {
        public const string PROG_ID = "RapidTest.Addin.Connect";

        public string ProgID
        {
            get { return PROG_ID; }
        }
    }
}
