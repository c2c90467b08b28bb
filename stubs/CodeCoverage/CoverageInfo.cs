// Stand-in for Visual Studio 2010's code coverage analysis (Microsoft.VisualStudio.CodeCoverage):
// reads a coverage file that the vsperfmon stand-in (stubs/PerformanceTools) wrote into the data set
// that the ConvertCoverage task writes out as XML. It reads no real coverage.
using System.Data;
using System.IO;

namespace Microsoft.VisualStudio.CodeCoverage
{
    public static class CoverageInfoManager
    {
        /// <summary>Where the instrumented binaries' symbols are.</summary>
        public static string SymPath { get; set; }

        /// <summary>Where the instrumented binaries are.</summary>
        public static string ExePath { get; set; }

        public static CoverageInfo CreateInfoFromFile(string fileName)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("Coverage file not found", fileName);
            return new CoverageInfo(fileName);
        }
    }

    public class CoverageInfo
    {
        private readonly string _fileName;

        internal CoverageInfo(string fileName)
        {
            _fileName = fileName;
        }

        public CoverageDS BuildDataSet(object filter)
        {
            var data = new CoverageDS();
            // Reads the file as DataSet XML, whereas the real library reads vsperfmon's binary
            // coverage file.
            data.ReadXml(_fileName);
            return data;
        }
    }

    /// <summary>The coverage of a run: the monitoring session the coverage file records.</summary>
    public class CoverageDS : DataSet
    {
        public CoverageDS()
            : base("CoverageDS")
        {
            var session = Tables.Add("Session");
            session.Columns.Add("Output");
            session.Columns.Add("Started");
            session.Columns.Add("Stopped");
        }
    }
}
