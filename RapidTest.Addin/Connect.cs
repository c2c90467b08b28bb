/*
 * Serves as the Visual Studio add-in entry point. The host calls OnConnection, which sets up
 * logging and stops early if TimeBomb reports expiry. Otherwise it creates one Logic object shared
 * by the change, build and solution event handlers. The command bar and the user-action handler
 * need a fully started IDE, so they are created either in OnConnection, when the add-in loads
 * after startup, or in OnStartupComplete. QueryStatus and Exec pass command requests to the
 * command bar once it exists, and OnDisconnection tears everything down.
 */
using System;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using RapidTest.Addin.AddinGui;
using RapidTest.Addin.DTEEventHandlers;

namespace RapidTest.Addin
{
    public class Connect : IDTExtensibility2, IDTCommandTarget
    {
        private DTE2 _applicationObject;
        private AddIn _addInInstance;

        private CommandBarGui _CommandBarGui;
        private Logic _logic;
        private BuildEventsHandler _buildEventsHandler;
        private SolutionEventsHandler _solutionEventsHandler;
        private ChangeEventsHandler _changeEventsHandler;
        private UserActionsEventsHandler _userActionsEventsHandler;
        
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            try
            {
                // Logging is configured first, so the debug lines below and those from the expiry
                // check have somewhere to go.
                Logger.Initialize();
                _log.Debug("Initialization Started");

                // On expiry the method returns before any field is set, which leaves _logic and
                // _CommandBarGui null; the later null checks rely on this.
                if (Expired())
                {
                    MessageBox.Show("The version has expired. Please donwload and install a new version from http://www.downloads.example/");
                    return;
                }

                _applicationObject = (DTE2)application;
                _addInInstance = (AddIn)addInInst;

                _logic = new Logic(_applicationObject);
                _changeEventsHandler = new ChangeEventsHandler(_applicationObject, _logic);
                _buildEventsHandler = new BuildEventsHandler(_applicationObject, _logic);
                _solutionEventsHandler = new SolutionEventsHandler(_applicationObject, _logic);

                // When the add-in loads after the IDE has started, the startup-complete
                // notification has already passed, so the command bar is built here.
                if (connectMode == ext_ConnectMode.ext_cm_AfterStartup)
                {
                    _CommandBarGui = new CommandBarGui(_applicationObject, _addInInstance);
                    _userActionsEventsHandler = new UserActionsEventsHandler(_logic, _CommandBarGui);
                }
               
                _log.Debug("Initialization Ended");
            }
            catch (Exception e)
            {
                // Errors are shown to the user in three boxes and then swallowed, so the host
                // keeps running.
                MessageBox.Show(e.Message);
                MessageBox.Show(e.Source);
                MessageBox.Show(e.StackTrace);
            }
        }

        public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
        {
            if (_CommandBarGui != null) _CommandBarGui.QueryStatus(commandName, neededText, ref status, ref commandText);
        }

        public void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
        {
            if (_CommandBarGui != null) _CommandBarGui.Exec(commandName, executeOption, ref handled);
        }

        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
        {
            _log.Debug("Shutting Down");

            // The command bar is removed only when the IDE shuts down or the user unloads the
            // add-in.
            if(disconnectMode == ext_DisconnectMode.ext_dm_HostShutdown
               || disconnectMode == ext_DisconnectMode.ext_dm_UserClosed)
            {
                if (_CommandBarGui != null) _CommandBarGui.Dispose();
            }

            if (_logic == null) return;
            _changeEventsHandler.Dispose();
            _solutionEventsHandler.Dispose();
            _buildEventsHandler.Dispose();
            // The handlers are disposed before Logic.Shutdown, the reverse of the order in which
            // they were created.
            _logic.Shutdown();
            _log.Debug("Finished");
        }

        public void OnAddInsUpdate(ref Array custom)
        {
        }

        public void OnStartupComplete(ref Array custom)
        {
            _CommandBarGui = new CommandBarGui(_applicationObject, _addInInstance);
            _userActionsEventsHandler = new UserActionsEventsHandler(_logic, _CommandBarGui);
        }


        public void OnBeginShutdown(ref Array custom)
        {
        }

        private bool Expired()
        {
            var timeBomb = new TimeBomb();
            return timeBomb.HasExploded();
        }

        private static log4net.ILog _log = log4net.LogManager.GetLogger(typeof (Connect));
    }
}
