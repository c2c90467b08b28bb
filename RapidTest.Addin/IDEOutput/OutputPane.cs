/*
 * Writes RapidTest run start, totals and failures to the Output window's Build pane, which the
 * constructor looks up once and every method writes to.
 */
using System.Collections;
using System.Collections.Generic;
using EnvDTE80;
using EnvDTE;
using System;
using RapidTest.Addin.ResultParsers;

namespace RapidTest.Addin.IDEOutput
{
	class OutputPane : IOutputPane
	{
		private OutputWindowPane _buildPane;

		public OutputPane(DTE2 applicationObject)
		{
			// If several panes are named Build the last one is kept; if none is, the field stays
			// null.
			foreach (OutputWindowPane pane in applicationObject.ToolWindows.OutputWindow.OutputWindowPanes)
			{
				if (pane.Name == "Build")
				{
					_buildPane = pane;
				}
			}
		}

		public void StartRun()
		{
			_buildPane.OutputString("------ RapidTest: Test Execution Started ------" + Environment.NewLine);
		}

		public void EndRun(int passed, int failed, int skipped)
		{
			var endString = String.Format(
				"========== RapidTest: {0} passed, {1} failed, {2} skipped ==========",
				passed, failed, skipped) + Environment.NewLine;

			_buildPane.OutputString(endString);
		}

		public void UpdateFailures(IList<FailureData> failures)
		{
			foreach (var f in failures)
			{
				var failure = String.Format("Test '{0}'{1} Failed: {2}{3}{4}",
					f.TestMethodFullName,
					Environment.NewLine,
					f.Message,
					Environment.NewLine,
					f.FileName);
				failure += String.Format("({0},0): ", f.LineNumber);
				failure += f.StackTrace + Environment.NewLine;

				_buildPane.OutputString(failure);
			}
		}

		public void WriteMessage(string message)
		{
			_buildPane.OutputString(message);
		}
	}
}
