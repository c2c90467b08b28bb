/*
 * Relays the IDE's solution open and close notifications to the shared Logic, logging each one at
 * Info level first; the SolutionEvents source is kept in a field beside it.
 */
using System;
using EnvDTE;
using EnvDTE80;

namespace RapidTest.Addin.DTEEventHandlers
{
    internal partial class SolutionEventsHandler : IDisposable
    {
        private SolutionEvents _MySolutionEvents;
        private Logic _logic;

        private void SolutionClosing()
        {
            _log.Info("Handling Solution Closed Event");
            _logic.SolutionClosed();
        }

        private void SolutionOpened()
        {
            _log.Info("Handling Solution Open Event");
            _logic.SolutionOpened();
        }

        private static log4net.ILog _log = log4net.LogManager.GetLogger(typeof (SolutionEventsHandler));
    }
}
