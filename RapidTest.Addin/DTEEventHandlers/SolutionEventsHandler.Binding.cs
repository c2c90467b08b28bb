/*
 * Connects solution opening and closing to SolutionOpened and SolutionClosing, and Dispose undoes
 * both subscriptions, so a disposed handler hears neither event.
 */
using EnvDTE80;

namespace RapidTest.Addin.DTEEventHandlers
{
    internal partial class SolutionEventsHandler
    {
        public SolutionEventsHandler(DTE2 applicationObject, Logic logic)
        {
            _log.Debug("Registering Solution Events");
            _logic = logic;
            _MySolutionEvents = applicationObject.Events.SolutionEvents;
            _MySolutionEvents.Opened += SolutionOpened;
            // BeforeClosing is raised while the solution is still open, so the closing handler can
            // still reach its contents.
            _MySolutionEvents.BeforeClosing += SolutionClosing;
        }

        public void Dispose()
        {
            _log.Debug("Unregistering Solution Events");
            _MySolutionEvents.Opened -= SolutionOpened;
            _MySolutionEvents.BeforeClosing -= SolutionClosing;
        }
    }
}
