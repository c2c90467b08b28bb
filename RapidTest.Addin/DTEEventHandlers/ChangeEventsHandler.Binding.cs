/*
 * Routes each changed line in any text editor to OnLineChanged, and Dispose detaches that handler
 * from the same events object.
 */
using EnvDTE80;

namespace RapidTest.Addin.DTEEventHandlers
{
	partial class ChangeEventsHandler
	{
		public ChangeEventsHandler(DTE2 applicationObject, Logic logic)
		{
			_log.Debug("Registering Text Editor Events");
			_applicationObject = applicationObject;
			_logic = logic;
			// A null window asks for the editor events of every window, not of one document.
			_textEditorEvents = applicationObject.Events.get_TextEditorEvents(null);
			_textEditorEvents.LineChanged += OnLineChanged;
		}

		public void Dispose()
		{
			_log.Debug("Unregistering Text Editor Events");
			_textEditorEvents.LineChanged -= OnLineChanged;
		}
	}
}
