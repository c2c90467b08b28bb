namespace RapidTest.Addin.ResultParsers
{
    using System;
    using SdkTypes;
    using Descriptors;

    internal class StackTraceParser
    {
        private static readonly string[] _StackTraceSeperators = new[] { Environment.NewLine, "\n" };

        public static string FormatStackTrace(string stackTrace)
        {
            var sb = "";
            string[] lines = stackTrace.Split(_StackTraceSeperators, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                sb += FormatLine(line) + Environment.NewLine;
            }

            return sb;
        }

        public static string FormatLine(string line)
        {
            string methodName = ParseMethodName(line);
            int linenumber = ParseLineNumber(line);
            string filename = ParseFileName(line);

            return string.Format("{0}({1},0) : {2}", filename, linenumber, methodName);
        }

        private static string ParseMethodName(string line)
        {
            int startIndex = line.IndexOf("at ") + 3;
            int endIndex = line.IndexOf(" in ");
            return line.Substring(startIndex, endIndex - startIndex);
        }

        public static int ParseLineNumber(string stackTrace)
        {
            if (string.IsNullOrEmpty(stackTrace)) return 0;

            string lineMarker = ":line ";
            int lineMarkerIndex = stackTrace.IndexOf(lineMarker);
            var content = stackTrace.Substring(lineMarkerIndex + lineMarker.Length);

            return int.Parse(content.Split(_StackTraceSeperators, StringSplitOptions.RemoveEmptyEntries)[0]);
        }

        public static string ParseFileName(string stackTrace)
        {
            if (string.IsNullOrEmpty(stackTrace)) return "";
            string fileNameMarker = "in ";
            string lineMarker = ":line ";
            int fileNameMarkerIndex = stackTrace.IndexOf(fileNameMarker) + fileNameMarker.Length;
            int lineMarkerIndex = stackTrace.IndexOf(lineMarker);

            return stackTrace.Substring(fileNameMarkerIndex, lineMarkerIndex-fileNameMarkerIndex);
        }
    }
}
