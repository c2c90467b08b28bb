/*
 * Reads and writes the excluded test dll list in a solution's configuration file. The constructor
 * creates the working directory and, if the file is absent, a file holding an empty RapidTest
 * root. Each call then reloads the file from disk, so edits made to it between calls are seen. A
 * file that is not well-formed XML makes either call throw.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using log4net;

namespace RapidTest.Addin.Configuration
{
    /// <summary>
    /// The settings RapidTest keeps for one solution, in RapidTest.[solution].xml in the working directory.
    /// </summary>
    internal class RapidTestConfiguration : IConfig
    {
        private static ILog _log = LogManager.GetLogger(typeof(RapidTestConfiguration));
        private readonly string _configFileName;

        public RapidTestConfiguration(string solutionName)
        {
            string workingDir = Utils.GetWorkingPath();
            Directory.CreateDirectory(workingDir);

            _configFileName = Path.Combine(workingDir, string.Format("RapidTest.{0}.xml", solutionName));
            if (!File.Exists(_configFileName))
            {
                _log.Info("Creating configuration file " + _configFileName);
                new XDocument(new XElement("RapidTest")).Save(_configFileName);
            }
        }

        public IList<string> ReadExcludedList()
        {
            XDocument doc = XDocument.Load(_configFileName);
            // Descendants searches at any depth and merges every ExcludedTestDlls section. With
            // two sections of one Dll each, the result has two names, and with no section it is
            // empty.
            return doc.Descendants("ExcludedTestDlls").Elements("Dll").Select(dll => dll.Value).ToList();
        }

        public void UpdateExcludeList(IList<string> excludedTestDlls)
        {
            XDocument doc = XDocument.Load(_configFileName);
            // Every existing section is removed before one new section is added under the root, so
            // repeated updates never stack sections. An empty list writes an empty section.
            doc.Descendants("ExcludedTestDlls").Remove();
            doc.Root.Add(new XElement("ExcludedTestDlls", excludedTestDlls.Select(dll => new XElement("Dll", dll))));
            doc.Save(_configFileName);
        }
    }
}
