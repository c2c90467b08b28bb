/*
 * Lets the add-in run tests in a separate RapidTest.TestRunner process reached over a WCF named
 * pipe. When no runner holds its global mutex, the constructor starts that process with CLR
 * profiling enabled. It then registers this proxy's GUID with the runner. RunTests sends test
 * descriptors over the same channel, and Dispose unregisters and closes the channel factory.
 * Failures are retried: OpenConnection up to three attempts a second apart, Register up to six
 * attempts two seconds apart, and RunTests and Unregister once after reopening the connection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using log4net;
using System.IO;
using RapidTest.Addin.Descriptors;
using RapidTest.TestRunner;

namespace RapidTest.Addin.TestRunners
{
	class NUnitRunnerProxy : IRunnerProxy, IDisposable
	{
		private static ILog _log = LogManager.GetLogger(typeof(NUnitRunnerProxy));

		private const string RapidTest_NUNIT_RUNNER = "RapidTest.TestRunner.exe";
		private const string PROFILER_GUID = "{D5EFBEAC-DE2F-49BA-AE6A-DF6E7411E4BF}";

		private Process _RunnerProc;
		private readonly Guid _proxyGuid = Guid.NewGuid();
		private ChannelFactory<ITestExecuter> _ChannelFactory;
		private ITestExecuter _TestExecuter;
		/// <summary>
		/// Attempt counters for Register and OpenConnection, each reset to 0 when its step
		/// succeeds.
		/// </summary>
		private int _sendCounter = 0;
		private int _reconnectionCounter = 0;

		public NUnitRunnerProxy()
		{
			_log.Debug("Initializing NUnitRunnerProxy");
			if (RunnerIsDown())
			{
				StartUpTestRunnerProcess();
			}
			Register();
		}


		public string RunTests(IList<TestCaseDescriptor> testsNames)
		{
			_log.Debug(string.Format("Running {0} Tests", testsNames.Count));
			foreach (var t in testsNames)
			{
				_log.Debug(t.ToString());
			}

			var tests = new TestCaseDescriptor[testsNames.Count];
			// The executer takes an array, so the list is copied first.
			testsNames.CopyTo(tests, 0);

			try
			{
				using (new StopperLogger(_log, "Test Execution"))
				{
					return _TestExecuter.RunTests(tests);
				}
			}
			catch (Exception e)
			{
				_log.Debug(e.Message);

				_log.Error("Failed To execute Tests - reopenning Connection and trying again");
				// Only one retry is made: a second failure after reconnecting propagates to the
				// caller.
				_TestExecuter = OpenConnection();

				return _TestExecuter.RunTests(tests);
			}
			finally
			{
				_log.Debug("Test Run Finished");
			}
		}

		public void Dispose()
		{
			// Unregister may replace _ChannelFactory while reconnecting, so closing it afterwards
			// closes the latest factory.
			Unregister();
			this._ChannelFactory.Close();
		}

		private bool RunnerIsDown()
		{
			try
			{
				// Whether the runner is up is read from this global named mutex, and the handle is
				// closed at once since only its existence matters. Exceptions other than
				// WaitHandleCannotBeOpenedException propagate to the constructor.
				var mutex = Mutex.OpenExisting("Global\\RapidTest.TestRunner.Single.Mutex");
				mutex.Close();

				_log.Debug("Mutex exists, runner is Up");
				return false;
			}
			catch (WaitHandleCannotBeOpenedException)
			{
				_log.Debug("Mutex does not exists, runner is down");
				return true;
			}
		}

		private void StartUpTestRunnerProcess()
		{
			var startInfo = ActivateRapidTestProfiler();
			string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			// The runner executable is expected in the same directory as this add-in assembly.
			startInfo.FileName = Path.Combine(path, RapidTest_NUNIT_RUNNER);
			RunNunitTestRunnerProcess(startInfo);
		}

		private static ProcessStartInfo ActivateRapidTestProfiler()
		{
			var startInfo = new ProcessStartInfo();
			startInfo.CreateNoWindow = true;

			// These CLR variables make the child's runtime load the profiler whose COM class id is
			// PROFILER_GUID, overwriting any inherited values.
			if (startInfo.EnvironmentVariables.ContainsKey("COR_ENABLE_PROFILING"))
				startInfo.EnvironmentVariables["COR_ENABLE_PROFILING"] = "1";
			else
				startInfo.EnvironmentVariables.Add("COR_ENABLE_PROFILING", "1");

			if (startInfo.EnvironmentVariables.ContainsKey("COR_PROFILER"))
				startInfo.EnvironmentVariables["COR_PROFILER"] = PROFILER_GUID;
			else
				startInfo.EnvironmentVariables.Add("COR_PROFILER", PROFILER_GUID);

			if (startInfo.EnvironmentVariables.ContainsKey("COMPLUS_ProfAPI_ProfilerCompatibilitySetting"))
				startInfo.EnvironmentVariables["COMPLUS_ProfAPI_ProfilerCompatibilitySetting"] = "EnableV2Profiler";
			else
				startInfo.EnvironmentVariables.Add("COMPLUS_ProfAPI_ProfilerCompatibilitySetting", "EnableV2Profiler");

			startInfo.EnvironmentVariables.Add("RapidTest_PROFILER_BREAK", "0");
			startInfo.EnvironmentVariables["MONO_ENV_OPTIONS"] = "--debug --profile=rapidtest";
			// Prepends the install directory. When the variable is unset the indexer gives null,
			// leaving just the directory and a trailing separator.
			startInfo.EnvironmentVariables["LD_LIBRARY_PATH"] = Utils.GetInstallDir() + Path.PathSeparator + startInfo.EnvironmentVariables["LD_LIBRARY_PATH"];

			// Must be false for EnvironmentVariables to reach the child process.
			startInfo.UseShellExecute = false;
			return startInfo;
		}

		private void RunNunitTestRunnerProcess(ProcessStartInfo startInfo)
		{
			_RunnerProc = new Process();
			_RunnerProc.StartInfo = startInfo;
			_log.Debug(String.Format("Running Process: {0}", startInfo.FileName));
			_RunnerProc.Start();
		}

		private void Register()
		{
			// Attempts 1 to 6 increment the counter before trying; a seventh call sees 6 and
			// throws instead of retrying.
			if (_sendCounter >= 6)
			{
				throw new ApplicationException("Failed to Send Register Command");
			}

			try
			{
				_sendCounter++;
				_TestExecuter = OpenConnection();
				_TestExecuter.Register(_proxyGuid);
				_sendCounter = 0;
			}
			catch (Exception e)
			{
				_log.Error("Failed To Register - reopenning Connection and trying again " + e.Message);
				if (e.InnerException != null)
					_log.Error("Inner " + e.InnerException.Message);

				Thread.Sleep(2000);
				Register();
			}
		}

		private ITestExecuter OpenConnection()
		{
			if(_reconnectionCounter>=3)
			{
				throw new ApplicationException("Failed to connect to test runner");
			}

			try
			{
				_reconnectionCounter++;
				_log.Debug("Opening Connection to runner");
				NetNamedPipeBinding binding = new NetNamedPipeBinding();
				binding.TransferMode = TransferMode.Streamed;
				binding.ReaderQuotas.MaxStringContentLength = 1024 * 1024;
				binding.SendTimeout = new TimeSpan(0, 10, 0);
				binding.MaxReceivedMessageSize = 1 * 1024 * 1024;

				if (_ChannelFactory != null) _ChannelFactory.Abort();
				_ChannelFactory = new ChannelFactory<ITestExecuter>(binding, new EndpointAddress(new Uri("net.pipe://localhost/TestRunners")));
				_reconnectionCounter = 0;
				return _ChannelFactory.CreateChannel();
			}
			catch (Exception e)
			{
				_log.Error("Failed To Open Connection: " + e.Message);
				Thread.Sleep(1000);
				return OpenConnection();
			}
		}

		private void Unregister()
		{
			try
			{
				_TestExecuter.UnRegister(_proxyGuid);
			}
			catch (Exception)
			{
				_log.Error("Failed To UnRegister - reopenning Connection and trying again");

				_TestExecuter = OpenConnection();
				_TestExecuter.UnRegister(_proxyGuid);
			}
		}
	}
}
