/*
 * Turns a .NET or Mono stack trace into compiler-style lines of the form file(line,0) : method,
 * which the IDE can link to source. Each frame is first rewritten from Mono's location syntax to
 * the .NET form. It is then split into method, file and line by plain searches for "at ", " in "
 * and ":line ".
 */
namespace RapidTest.Addin.ResultParsers
{
    using System;
    using System.Text.RegularExpressions;
    using Descriptors;

    internal class StackTraceParser
    {
        private static readonly string[] _StackTraceSeperators = new[] { Environment.NewLine, "\n" };
        /// <summary>
        /// The greedy group backtracks to the last colon, so a drive letter stays in the path. The
        /// trailing carriage return is consumed, so it never reaches int.Parse.
        /// </summary>
        private static readonly Regex _MonoFrameLocation = new Regex(@" \[0x[0-9a-f]+\] in (.+):(\d+)[ \r]*$", RegexOptions.Multiline);

        public static string FormatStackTrace(string stackTrace)
        {
            var sb = "";
            // Both separators are used, so traces with lone \n breaks split as well; blank lines
            // are dropped.
            string[] lines = ToDotNetFrames(stackTrace).Split(_StackTraceSeperators, StringSplitOptions.RemoveEmptyEntries);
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
            // A frame without a file location takes the method name to the end of the line.
            if (endIndex < 0) endIndex = line.Length;
            return line.Substring(startIndex, endIndex - startIndex);
        }

        public static int ParseLineNumber(string stackTrace)
        {
            if (string.IsNullOrEmpty(stackTrace)) return 0;
            stackTrace = ToDotNetFrames(stackTrace);

            string lineMarker = ":line ";
            int lineMarkerIndex = stackTrace.IndexOf(lineMarker);
            if (lineMarkerIndex < 0) return 0;
            var content = stackTrace.Substring(lineMarkerIndex + lineMarker.Length);

            // Only the text up to the next line break is parsed, so a multi-frame trace yields the
            // first frame's number.
            return int.Parse(content.Split(_StackTraceSeperators, StringSplitOptions.RemoveEmptyEntries)[0]);
        }

        public static string ParseFileName(string stackTrace)
        {
            if (string.IsNullOrEmpty(stackTrace)) return "";
            stackTrace = ToDotNetFrames(stackTrace);
            string fileNameMarker = " in ";
            string lineMarker = ":line ";
            int fileNameMarkerIndex = stackTrace.IndexOf(fileNameMarker) + fileNameMarker.Length;
            int lineMarkerIndex = stackTrace.IndexOf(lineMarker);
            if (lineMarkerIndex < 0) return "";

            return stackTrace.Substring(fileNameMarkerIndex, lineMarkerIndex-fileNameMarkerIndex);
        }

        /// <summary>Mono writes a frame as "at N.C.M () [0x00001] in /path/File.cs:15"; .NET as "... in C:\path\File.cs:line 15".</summary>
        private static string ToDotNetFrames(string stackTrace)
        {
            return _MonoFrameLocation.Replace(stackTrace, " in $1:line $2");
        }
    }
}
