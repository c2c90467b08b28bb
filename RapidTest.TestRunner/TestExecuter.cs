/*
 * Implements the ITestExecuter service that clients call to register, run tests and unregister.
 * Registered client IDs live in a static list that is shared by the service instances and guarded
 * by a lock. When UnRegister leaves the list empty, the server in Program is signalled to shut
 * down. RunTests passes the descriptors to a fresh NUnitRunner, counts the completed run, and
 * returns NUnit's result as an XML string; failures are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using log4net;
using NUnit.Core;
using NUnit.Util;
using RapidTest.Addin;
using RapidTest.Addin.Descriptors;

namespace RapidTest.TestRunner
{
    public class TestExecuter : ITestExecuter
    {
        private static ILog _log = LogManager.GetLogger(typeof(TestExecuter));
        
        /// <summary>
        /// Static, so registrations outlive any single service instance. A client that registers
        /// twice is stored twice and needs two UnRegister calls before its ID is gone.
        /// </summary>
        private static List<Guid> clients = new List<Guid>();
        /// <summary>
        /// Counts completed runs; only RunEnded changes it.
        /// </summary>
        private static int testcount = 0;

        [Obfuscation(Exclude = true)]
        private void RunEnded()
        {
            testcount += 1;
            _log.Info("Run Ended");
        }

        #region ITestExecutor Members
        
        public void Register(Guid clientID)
        {
            _log.Debug("Registered Client: " + clientID);
            lock (clients) clients.Add(clientID);
        }

        public void UnRegister(Guid clientID)
        {
            _log.Debug("UnRegistered Client: " + clientID );
            lock (clients)
            {
                clients.Remove(clientID);
                // Checked under the same lock as Remove. An UnRegister for an ID that was never
                // registered still triggers shutdown if the list is empty.
                if (clients.Count <= 0)
                {
                    _log.Debug("Last client Closing Runner.");
                    Program._lastClientLeft.Set();
                }
            }
        }

        public string RunTests(TestCaseDescriptor[] testNames)
        {
            try
            {
                // An empty request returns an empty string rather than XML. A null array would
                // throw here, and the catch below would log it and rethrow.
                if (testNames.Length == 0)
                {
                    _log.Debug("Requested to Run, but got no tests");
                    return string.Empty;
                }

                _log.Debug(string.Format("Running {0} tests", testNames.Length));
                LogTests(testNames);

                // A new NUnitRunner is built for each request, so its constructor's service setup
                // runs every time.
                var runner = new NUnitRunner();
                var tests = new List<TestCaseDescriptor>();
                tests.AddRange(testNames);
                TestResult res;
                using (new StopperLogger(_log, "Test Execution"))
                {
                    res = runner.RunTests(tests);
                    // RunEnded runs only if runner.RunTests returned without throwing.
                    RunEnded();
                }
                _log.Debug(string.Format("Finished Running {0} tests", res.Results.Count));
                return ConvertToXml(res);
            }
            catch (Exception ex)
            {
                _log.Error("Execution FAiled");
                WriteErrorToFile(ex);
                // throw; keeps the original stack trace, so the service call still faults for the
                // client, carrying details because of the host's debug behavior.
                throw;
            }
        }

        private void WriteErrorToFile(Exception ex)
        {
            _log.Fatal(ex.Message);
            _log.Fatal(ex.StackTrace);
            _log.Fatal(ex.InnerException);
            _log.Fatal(ex.Source);
            _log.Fatal(ex.Data);
        }

        private string ConvertToXml(TestResult results)
        {
            StringBuilder output = new StringBuilder();
            // XmlResultWriter writes into the StringBuilder through a StringWriter, so the builder
            // holds the XML once SaveTestResult returns.
            XmlResultWriter xmlWriter = new XmlResultWriter(new StringWriter(output));
            xmlWriter.SaveTestResult(results);
            return output.ToString();
        }
        
        private void HandleError(TestCaseDescriptor[] testNames, TestResult results, string onThisMachine)
        {
            _log.Error("Executed test number mismatch requested test number");
            _log.Error("Requested Tests:" );
            foreach (var item in testNames)
            {
                _log.Error(item.ToString());
            }
        }
        
        
        private void LogTests(TestCaseDescriptor[] testNames)
        {
            foreach (var item in testNames)
            {
                _log.Debug(item.ToString());
            }
        }
        #endregion
    }
}
