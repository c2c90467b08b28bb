/*
 * Holds one failing test's message, test identity and stack trace; the constructor derives the
 * formatted trace and the failing file and line from the raw trace, so callers pass only that.
 */
using RapidTest.Addin.Descriptors;

namespace RapidTest.Addin.ResultParsers
{
    /// <summary>One failing test: its message, its stack in Visual Studio's clickable form, and where it failed.</summary>
    internal class FailureData
    {
        public FailureData(string message, string stackTrace, TestCaseDescriptor testDescriptor)
        {
            Message = message;
            TestDescriptor = testDescriptor;
            // The stored StackTrace is the formatted one, while file and line are both read from
            // the raw trace.
            StackTrace = StackTraceParser.FormatStackTrace(stackTrace);
            FileName = StackTraceParser.ParseFileName(stackTrace);
            LineNumber = StackTraceParser.ParseLineNumber(stackTrace);
        }

        public string Message { get; private set; }

        public string StackTrace { get; private set; }

        public TestCaseDescriptor TestDescriptor { get; private set; }

        public string FileName { get; private set; }

        public int LineNumber { get; private set; }

        public string TestMethodFullName
        {
            // Builds the Class.Method name the error list shows for this failure.
            get { return TestDescriptor.ClassName + "." + TestDescriptor.MethodName; }
        }
    }
}
