/*
 * Shows test failures as errors in Visual Studio's error list. Each update replaces every earlier
 * entry with one error task per failure, carrying the test name, message, file and line, so the
 * entry opens the failing line.
 */
using System.Collections.Generic;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using RapidTest.Addin.ResultParsers;

namespace RapidTest.Addin.IDEOutput
{
    /// <summary>Shows the failing tests in Visual Studio's error list, each at the file and line it failed.</summary>
    class VsErrorList : IErrorList
    {
        private ErrorListProvider _ErrorListProvider;

        public VsErrorList(DTE2 dte)
        {
            // The DTE object also implements the OLE service provider interface, which
            // ServiceProvider wraps to get the error list service.
            var serviceProvider = new ServiceProvider((Microsoft.VisualStudio.OLE.Interop.IServiceProvider)dte);
            _ErrorListProvider = new ErrorListProvider(serviceProvider);
        }

        public void UpdateErrorList(IList<FailureData> newFailures)
        {
            // Clearing first means the list shows only the latest run, and an empty list removes
            // all earlier errors.
            _ErrorListProvider.Tasks.Clear();
            foreach (var failure in newFailures)
            {
                _ErrorListProvider.Tasks.Add(CreateTask(failure));
            }
        }

        private static ErrorTask CreateTask(FailureData failure)
        {
            return new ErrorTask
                       {
                           ErrorCategory = TaskErrorCategory.Error,
                           Text = string.Format("Test '{0}' Failed: {1}", failure.TestMethodFullName, failure.Message),
                           Document = failure.FileName,
                           Line = failure.LineNumber - 1
                       };
        }
    }
}
