/*
 * Reacts to text edits by turning the changed line into a code-change notice for _logic.
 * OnLineChanged finds the enclosing class and method at the start point. A test method yields a
 * TestChange that also carries the project's assembly name, and any other method yields a
 * MethodChange. Edits outside a class are ignored, and every exception ends in OnLineChanged's
 * catch, so a failed lookup only produces a debug log entry.
 */
using System;
using EnvDTE80;
using EnvDTE;
using log4net;
using RapidTest.Addin.Descriptors;
using RapidTest.Addin.ExtensionMethods;
using RapidTest.Addin.CodeChanges;

namespace RapidTest.Addin.DTEEventHandlers
{
	partial class ChangeEventsHandler : IDisposable
	{
		static ILog _log = LogManager.GetLogger(typeof(ChangeEventsHandler));

		DTE2 _applicationObject;
		TextEditorEvents _textEditorEvents;
		Logic _logic;

		private void OnLineChanged(TextPoint startpoint, TextPoint endpoint, int hint)
		{
			try
			{
				_log.Debug(string.Format("Handling OnLineChanged Event at {0}:{1} - {2}", _applicationObject.ActiveDocument.Name, startpoint.Line, endpoint.Line));
				string name = GetClassName(startpoint);
				if (string.IsNullOrEmpty(name))
				{
					return;
				}

				bool isTest;
				string methodName = GetMethodName(startpoint, out isTest);
				if (isTest)
				{
					Project methodProj = _applicationObject.ActiveDocument.ProjectItem.ContainingProject;
					string assemblyName = methodProj.GetAssemblyName();

					_logic.HandleCodeChange(new TestChange(new TestCaseDescriptor(assemblyName, name, methodName)));
				}
				else
				{
					_logic.HandleCodeChange(new MethodChange(new MethodDescriptor(name, methodName)));
				}
			}
			catch (Exception e)
			{
				_log.Debug("Exception caught OnLineChanged", e);
			}
		}

		private string GetClassName(TextPoint startpoint)
		{
			try
			{
				CodeElement element = startpoint.get_CodeElement(vsCMElement.vsCMElementClass);

				_log.Debug(String.Format("Class {0} has Changed", element.FullName));
				return element.FullName;
			}
			catch (NullReferenceException)
			{
				_log.Debug("Change outside Class Scope");
				return String.Empty;
			}
			catch
			{
				_log.Error("Error in Handling Change Event - Unrecognized Class");
				throw;
			}
		}

		private static string GetMethodName(TextPoint startpoint, out bool isTest)
		{
			try
			{
				CodeElement element = startpoint.get_CodeElement(vsCMElement.vsCMElementFunction);

				isTest = element.IsTestFunction();
				_log.Debug(String.Format("Change in method {0}, is test: {1}", element.Name, isTest));
				return element.Name;
			}
			catch
			{
				_log.Debug("Error in Handling Change Event - Unrecognized method");
				throw;
			}
		}
	}
}
