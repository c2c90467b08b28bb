/*
 * Adds two named commands, a reset and an enable/disable toggle, as buttons on the IDE's "Test"
 * command bar, and routes the IDE's status and execute callbacks for them to this class's events.
 * The constructor creates only the commands the IDE does not already know, naming each as the
 * add-in ProgID joined to the short name with a dot. QueryStatus and Exec match incoming names
 * against those same full names. The toggle keeps no field of its own: its state is the button
 * caption, found by scanning the bar, so Exec reads the caption, flips it and raises the matching
 * event. Dispose deletes the commands this instance created.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;


namespace RapidTest.Addin.AddinGui
{
    internal class CommandBarGui : IDisposable
    {
        public delegate void UserResetEventHandler();


        /// <summary>
        /// Raised by Exec when the reset command runs with the default execute option.
        /// </summary>
        public event UserResetEventHandler Reset;
        /// <summary>
        /// Raised after the toggle button's caption has switched from the Disable text to the
        /// Enable text.
        /// </summary>
        public event EventHandler OnDisableCalled;
        /// <summary>
        /// Raised after the toggle button's caption has switched from the Enable text to the
        /// Disable text.
        /// </summary>
        public event EventHandler OnEnableCalled;

        private const string RESET_COMMAND_NAME = "RapidReset";
        private const string RESET_BUTTON_TEXT = "Reset Rapid-Dev";
        private const string RESET_TOOL_TIP = "Force Execute of all tests on next build. (in case Rapid-dev is out of synch)";
        private const string RESET_ICON_FILE_NAME = "Reset.bmp";

        private const string DISABLEENABLE_COMMAND_NAME = "RapidDisableEnable";
        private const string DISABLE_BUTTON_TEXT = "Disable Rapid-Dev";
        private const string DISABLE_TOOL_TIP = "Disable the addin.";
        private const string DISABLE_ICON_FILE_NAME = "Reset.bmp";

        private const string ENABLE_BUTTON_TEXT = "Enable Rapid-Dev";
        private const string ENABLE_TOOL_TIP = "Enable the addin.";
        private const string ENABLE_ICON_FILE_NAME = "Reset.bmp";

        /// <summary>
        /// Holds only the commands created by this instance, which Dispose deletes; commands
        /// already present at construction are never added here.
        /// </summary>
        private IList<Command> _MyCommands = new List<Command>();
        private DTE2 _applicationObject;
        private AddIn _addInInstance;
        /// <summary>
        /// Set by CreateNewCommand to the "Test" bar each time a command is created.
        /// </summary>
        private CommandBar _testCommandBar;

        public CommandBarGui(DTE2 applicationObject, AddIn addInInstance)
        {
            _applicationObject = applicationObject;
            _addInInstance = addInInstance;
            AddTemporaryUI();
        }

        /// <summary>
        /// Reports both commands as supported and enabled, and any other name as unsupported; when
        /// the IDE asks for text instead of status, status is left untouched.
        /// </summary>
        public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
        {
            if (neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
            {
                if (commandName == ResetCommandUniqueName)
                {
                    status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
                }
                else if (commandName == GetCommandUniqueName(DISABLEENABLE_COMMAND_NAME))
                {
                    status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
                }
                else
                {
                    status = vsCommandStatus.vsCommandStatusUnsupported;
                }
            }
        }

        /// <summary>
        /// Only the caption changes; the command stays the same.
        /// </summary>
        private void ChangeCommandToDisable()
        {
            CommandBarControl control = GetEnableDisableCommandBarControl();
            control.Caption = DISABLE_BUTTON_TEXT;
        }

        private void ChangeCommandToEnable()
        {
            CommandBarControl control = GetEnableDisableCommandBarControl();
            control.Caption = ENABLE_BUTTON_TEXT;
        }

        /// <summary>
        /// handled stays false for other names or for non-default execute options, so the IDE can
        /// route the command elsewhere.
        /// </summary>
        public void Exec(string commandName, vsCommandExecOption executeOption, ref bool handled)
        {
            handled = false;
            if (executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
            {
                if (commandName == ResetCommandUniqueName)
                {
                    Reset();
                    handled = true;
                }

                if(commandName == GetCommandUniqueName(DISABLEENABLE_COMMAND_NAME))
                {
                    // A Disable caption means the add-in is currently on, so this click turns it
                    // off and the button then offers Enable.
                    if(IsDisableRequested)
                    {
                        ChangeCommandToEnable();
                        OnDisableCalled(this, EventArgs.Empty);
                    }
                    else
                    {
                        ChangeCommandToDisable();
                        OnEnableCalled(this, EventArgs.Empty);
                    }
                    handled = true;
                }
            }
        }

        /// <summary>
        /// Deletes every command recorded in _MyCommands from the IDE, then empties the list, so a
        /// second call does nothing.
        /// </summary>
        public void Dispose()
        {
            foreach (var command in _MyCommands)
            {
                command.Delete();
            }
            _MyCommands.Clear();
        }

        #region private methods
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "need to be handled in case command exists, and will work anyway")]
        private bool CommandExists(string commandName)
        {
            // A failed lookup throws, and any exception is taken to mean the command is absent.
            try
            {
                _applicationObject.Commands.Item(commandName, -1);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Runs from the constructor; each existence check stops a second registration when the IDE
        /// already holds that command.
        /// </summary>
        private void AddTemporaryUI()
        {
            //add reset control
            if (!CommandExists(ResetCommandUniqueName))
                CreateNewCommand(RESET_COMMAND_NAME, RESET_BUTTON_TEXT, RESET_TOOL_TIP, RESET_ICON_FILE_NAME);

            //add disableenable control
            if (!CommandExists(GetCommandUniqueName(DISABLEENABLE_COMMAND_NAME)))
                CreateNewCommand(DISABLEENABLE_COMMAND_NAME, DISABLE_BUTTON_TEXT, DISABLE_TOOL_TIP, DISABLE_ICON_FILE_NAME);
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.IntPtr.ToString", Justification = "Method results are not needed")]
        private void CreateNewCommand(string commandName, string text, string tooltip, string iconFileName)
        {
            // No context GUIDs are passed.
            object[] contextGuids = new object[] { };
            try
            {
                // Registers the command under the add-in with the given caption and tooltip,
                // marked as supported and enabled.
                Command command = _applicationObject.Commands.AddNamedCommand(_addInInstance, commandName, text, tooltip, true, 59, ref contextGuids,
                                                                              (int)(vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled));

                CommandBars cmdBars = (CommandBars)_applicationObject.CommandBars;
                // A failure in this lookup lands in the catch below, like a failure in any other
                // step.
                _testCommandBar = cmdBars["Test"];

                // Position Count + 1 appends the button after every existing control, because
                // positions are 1-based.
                CommandBarButton button = (CommandBarButton)command.AddControl(_testCommandBar, _testCommandBar.Controls.Count + 1);
                var pathToFile = Path.Combine(Utils.GetIconsDir(), iconFileName);
                IconUtils.SetControlPicture(button, pathToFile);
                button.Caption = text;
                // Starts a new group, which sets the button apart from the controls before it.
                button.BeginGroup = true;

                // The command is recorded only after every earlier step succeeds, so Dispose
                // deletes only commands that were fully built.
                _MyCommands.Add(command);
            }
            catch (Exception e)
            {
                // The exception is shown to the user and swallowed, and the constructor goes on to
                // the next command.
                MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// Gives the same result as GetCommandUniqueName(RESET_COMMAND_NAME).
        /// </summary>
        private string ResetCommandUniqueName
        {
            get
            {
                return string.Format("{0}.{1}", _addInInstance.ProgID, RESET_COMMAND_NAME);
            }
        }

        /// <summary>
        /// For ProgID P and the name RapidDisableEnable, this gives P.RapidDisableEnable, which is
        /// the form compared against in QueryStatus and Exec.
        /// </summary>
        private string GetCommandUniqueName(string commandName)
        {
            return string.Format("{0}.{1}", _addInInstance.ProgID, commandName);
        }

        /// <summary>
        /// Finds the toggle by its caption, which holds either the Disable or the Enable text;
        /// returns null when no control on the Test bar has either caption.
        /// </summary>
        private CommandBarControl GetEnableDisableCommandBarControl()
        {
            CommandBars cmdBars = (CommandBars)_applicationObject.CommandBars;
            CommandBar bar = cmdBars["Test"];
            for (int i = 0; i < bar.Controls.Count; i++)
            {
                // Controls is indexed from 1, so i + 1 visits positions 1 through Count.
                var control = bar.Controls[i + 1];
                if (control.Caption == DISABLE_BUTTON_TEXT)
                    return control;
                if (control.Caption == ENABLE_BUTTON_TEXT)
                    return control;
            }
            return null;
        }

        /// <summary>
        /// True when the button currently offers Disable, meaning the add-in is on.
        /// </summary>
        private bool IsDisableRequested
        {
            get
            {
                CommandBarControl control = GetEnableDisableCommandBarControl();
                if (control.Caption == DISABLE_BUTTON_TEXT)
                    return true;
                return false;
            }
        }
        #endregion
    }
}
