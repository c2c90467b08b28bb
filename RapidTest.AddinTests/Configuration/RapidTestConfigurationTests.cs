/*
 * Tests RapidTestConfiguration against real files under %AppData%/RapidTest/. When they are
 * missing, the constructor must create that directory and a RapidTest.{name}.xml file. It must
 * leave an existing file untouched, read its list of excluded DLLs, and overwrite that list on
 * update. Class setup puts the test assembly's config file under the add-in assembly's config name
 * and wipes the directory; cleanup wipes it again after each test, so every test starts with no
 * directory. Tests that need content copy a deployed sample file into place before constructing
 * the configuration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RapidTest.Addin.Configuration;

namespace RapidTest.AddinTests.Configuration
{
    [TestClass]
    [DeploymentItem(@"Configuration/TestData")]
    public class RapidTestConfigurationTests
    {
        /// <summary>
        /// The trailing slash matters because file names are appended straight onto this path.
        /// </summary>
        private static readonly string CONFIG_DIR = Environment.ExpandEnvironmentVariables(@"%AppData%/RapidTest/");
        /// <summary>
        /// Tests pass "dummy" to the constructor, so the file they expect on disk is
        /// RapidTest.dummy.xml.
        /// </summary>
        private readonly string CONFIG_FILENAME = CONFIG_DIR + "RapidTest.dummy.xml";

        [ClassInitialize]
        public static void CopyConfig(TestContext tetsContext)
        {
            // File.Copy without the overwrite flag throws if the target exists, hence the delete
            // first.
            if (File.Exists(@"RapidTest.Addin.dll.config"))
                File.Delete(@"RapidTest.Addin.dll.config");
            File.Copy(@"RapidTest.AddinTests.dll.config", @"RapidTest.Addin.dll.config");
            // Directory.Delete throws when the directory is absent, as on a first run; the message
            // is only printed so class setup still succeeds.
            try
            {
                Directory.Delete(CONFIG_DIR, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        [TestCleanup]
        public void TearDown()
        {
            // Without this, a file left by one test would make DeployConfigFile's File.Copy throw
            // in the next.
            try
            {
                Directory.Delete(CONFIG_DIR, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        [TestMethod]
        public void ctor_WorkignDirectoryDoesNotExists_CreateWorkingDirectory()
        {
            IConfig config = new RapidTestConfiguration("dummy");

            Assert.IsTrue(Directory.Exists(CONFIG_DIR));
        }

        [TestMethod]
        public void ctor_ConfigFileDoesNoExists_CreatesXML()
        {
            IConfig config = new RapidTestConfiguration("dummy");

            Assert.IsTrue(File.Exists(CONFIG_FILENAME));
        }

        [TestMethod]
        public void ctor_ConfigFileDoesNoExists_CreatedXmlIsEmpty()
        {
            IConfig config = new RapidTestConfiguration("dummy");

            XDocument document = XDocument.Load(CONFIG_FILENAME);
            // A freshly created file must hold exactly one node, an empty root element, with
            // nothing after it.
            Assert.AreEqual(1, document.DescendantNodes().Count());
            Assert.IsNull(document.FirstNode.NextNode);
        }

        [TestMethod]
        public void ctor_ConfigFileExists_FileIsLeftAsIs()
        {
            DeployConfigFile("dummy.xml");

            IConfig config = new RapidTestConfiguration("dummy");

            XDocument document = XDocument.Load(CONFIG_FILENAME);
            // FirstNode comes from the deployed dummy.xml, so finding it proves the constructor
            // did not replace the file.
            Assert.IsNotNull(document.Element("FirstNode"));
        }

        [TestMethod]
        public void ReadExcludedList_EmptyListInFile_ReturnsEmptyList()
        {
            DeployConfigFile("EmptyExcludeList.xml");

            IConfig config = new RapidTestConfiguration("dummy");

            var result = config.ReadExcludedList();
            Assert.AreEqual(0, result.Count);
        }

        [TestMethod]
        public void ReadExcludedList_3DllsInFile_ReturnsProperData()
        {
            DeployConfigFile("3dllsInExcludedList.xml");

            IConfig config = new RapidTestConfiguration("dummy");

            var result = config.ReadExcludedList();
            var expected = new List<string>
                               {
                                   "test1.dll", "test2.dll", "test3.dll"
                               };
            // CollectionAssert takes the non-generic ICollection; AreEquivalent ignores order.
            CollectionAssert.AreEquivalent(expected, result as ICollection);
        }

        [TestMethod]
        public void Update_EmptyList_WriteEmptyToFile()
        {
            DeployConfigFile("3dllsInExcludedList.xml");
            IConfig config = new RapidTestConfiguration("dummy");
            config.UpdateExcludeList(new List<string>());

            // Reads back through a second instance, so the check goes through the file rather than
            // the first instance.
            var result = ReadUpdatedListFromFile();
            Assert.AreEqual(0, result.Count);
        }

        [TestMethod]
        public void Update_ListWithValues_ValuesOverrideTheFile()
        {
            DeployConfigFile("3dllsInExcludedList.xml");
            IConfig config = new RapidTestConfiguration("dummy");

            var expected = new List<string>
                               {
                                   "replaced1.dll", "replaced2.dll", "replaced3.dll"
                               };
            config.UpdateExcludeList(expected);

            var result = ReadUpdatedListFromFile();

            CollectionAssert.AreEquivalent(expected, result as ICollection);
        }

        private void DeployConfigFile(string fileName)
        {
            Directory.CreateDirectory(CONFIG_DIR);
            // File.Copy throws if the target exists, which the per-test cleanup prevents.
            File.Copy(fileName, CONFIG_FILENAME);
        }

        private static IList<string> ReadUpdatedListFromFile()
        {
            // A new instance loads the file from disk, so the list it returns reflects what was
            // written by the earlier instance.
            IConfig newConfig = new RapidTestConfiguration("dummy");
            var result = newConfig.ReadExcludedList();
            return result;
        }
    }
}
