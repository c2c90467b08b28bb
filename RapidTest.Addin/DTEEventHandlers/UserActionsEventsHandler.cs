/*
 * Wires the command-bar GUI's reset, enable and disable events to the shared Logic object, and
 * removes those subscriptions again in Dispose.
 */
namespace RapidTest.Addin.DTEEventHandlers
{
    using EnvDTE;
    using EnvDTE80;
    using log4net;
    using RapidTest.Addin.AddinGui;
    using System;

    internal class UserActionsEventsHandler : IDisposable
    {
        private static ILog _log = LogManager.GetLogger(typeof(UserActionsEventsHandler));
        private Logic _logic;
        private CommandBarGui _commandBar;

        public UserActionsEventsHandler(Logic logic, CommandBarGui commandBar)
        {
            _log.Debug("Registering User Actions Events");
            _logic = logic;
            _commandBar = commandBar;
            // From here until Dispose, the command bar holds a reference to this handler through
            // these three subscriptions.
            _commandBar.Reset += UserReset;
            _commandBar.OnDisableCalled += HandleDisable;
            _commandBar.OnEnableCalled += HandleEnable;

        }

        public void Dispose()
        {
            _log.Debug("Unregistering User Actions Events");
            // Guards the unsubscription so Dispose does nothing to a command bar reference that is
            // null.
            if (_commandBar != null)
            {
                _commandBar.Reset -= UserReset;
                _commandBar.OnEnableCalled -= HandleEnable;
                _commandBar.OnDisableCalled -= HandleDisable;
            }
        }

        private void UserReset()
        {
            _log.Debug("Handling UserReset");
            _logic.UserReset();
        }

        private void HandleDisable(object sender, EventArgs e)
        {
            _log.Debug("Handling Disable Event");
            _logic.Enabled = false;
        }

        private void HandleEnable(object sender, EventArgs e)
        {
            _log.Debug("Handling Enable Event");
            // Enabled is set before the reset, so Logic.UserReset runs with Logic already enabled.
            _logic.Enabled = true;
            // Re-enabling goes through the same reset path as the user's Reset button.
            UserReset();
        }

    }
}
