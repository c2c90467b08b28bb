/*
 * Subscribes BuildEnded to Visual Studio's build-done event when the handler is built, and Dispose
 * removes that same subscription again.
 */
namespace RapidTest.Addin.DTEEventHandlers
{
    using EnvDTE80;

    internal partial class BuildEventsHandler
    {
        public BuildEventsHandler(DTE2 applicationObject, Logic logic)
        {
            _log.Debug("Registering Build Events");
            _logic = logic;
            // The event object is kept in a field so that Dispose detaches from the very instance
            // that was attached to.
            _MyBuildEvents = applicationObject.Events.BuildEvents;
            _MyBuildEvents.OnBuildDone += BuildEnded;
        }

        public void Dispose()
        {
            _log.Debug("Unregistering Build Events");
            _MyBuildEvents.OnBuildDone -= BuildEnded;
        }
    }
}
