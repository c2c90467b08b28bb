/*
 * MSBuild task that turns a Visual Studio binary coverage file into an XML dataset. It points
 * CoverageInfoManager at one folder for symbols and binaries, loads the coverage file, builds a
 * CoverageDS and writes it to OutputFile. Failures are logged as build errors rather than thrown.
 */
using Microsoft.Build.Utilities;
using System;
using System.IO;
using Microsoft.Build.Framework;
using Microsoft.VisualStudio.CodeCoverage;

namespace Reporting
{
    public class ConvertCoverage : Task
    {
        private string _coverageFile;
        [Required()]
        public string CoverageFile
        {
            get { return _coverageFile; }
            set { _coverageFile = value; }
        }

        private string _SymbolsDirectory;
        public string SymbolsDirectory
        {
            get { return _SymbolsDirectory; }
            set { _SymbolsDirectory = value; }
        }

        private string _outputFile;
        [Required()]
        public string OutputFile
        {
            get { return _outputFile; }
            set { _outputFile = value; }
        }


        public override bool Execute()
        {
            try
            {
                if (File.Exists(CoverageFile))
                {
                    this.Log.LogMessage(MessageImportance.Normal, "Converting VS Coverage File: {0}", CoverageFile);

                    string location = Path.GetDirectoryName(CoverageFile);
                    // Only a null SymbolsDirectory falls back to the coverage file's own folder.
                    if (SymbolsDirectory != null)
                    {
                        location = SymbolsDirectory;
                    }

                    //set the overall location 
                    CoverageInfoManager.SymPath = location;
                    // Both static paths are set before CreateInfoFromFile so the load uses this
                    // folder for symbols and executables alike.
                    CoverageInfoManager.ExePath = location;

                    CoverageInfo info = CoverageInfoManager.CreateInfoFromFile(CoverageFile);
                    CoverageDS data = info.BuildDataSet(null); //Harvest coverage data.
                    data.WriteXml(OutputFile);//write the data set out
                    this.Log.LogMessage(MessageImportance.Normal, "Written Xml Coverage File: {0}", OutputFile);

                }
                else
                {
                    this.Log.LogError("Non Existent Coverage File: {0}", CoverageFile);
                }
            }
            catch (Exception ex)
            {
                this.Log.LogErrorFromException(ex);
            }
            // Success means nothing was logged as an error, which covers the missing-file case and
            // any caught exception.
            return !this.Log.HasLoggedErrors;
        }
    }
}
