/*
 * Listens for the IDE's build-finished event and asks the shared Logic object to handle it, but
 * only after a build or rebuild-all action.
 */
namespace RapidTest.Addin.DTEEventHandlers
{
    using EnvDTE;
    using log4net;
    using System;

    internal partial class BuildEventsHandler : IDisposable
    {
        private static ILog _log = LogManager.GetLogger(typeof(BuildEventsHandler));
        private BuildEvents _MyBuildEvents;
        private Logic _logic;

        private void BuildEnded(vsBuildScope Scope, vsBuildAction Action)
        {
            _log.Debug("Caught Build Ended Event");

            // Other actions, such as clean or deploy, match no case and are ignored, as is Scope.
            switch (Action)
            {
                case vsBuildAction.vsBuildActionBuild:
                case vsBuildAction.vsBuildActionRebuildAll:
                    _log.Debug("Succesful build - Executing Tests");
                    _logic.HandleBuildFinishedEvent();
                    break;
            }
        }
    }
}
