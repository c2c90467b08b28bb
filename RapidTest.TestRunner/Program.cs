/*
 * Hosts the TestExecuter WCF service as a single machine-wide process and keeps it alive until the
 * last registered client unregisters. Main takes a named global mutex; a second instance prints a
 * message and exits with code 2. The server forces exception details into faults, opens the host,
 * and blocks on _lastClientLeft, which TestExecuter.UnRegister signals.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;

namespace RapidTest.TestRunner
{
    class Program
    {

        /// <summary>
        /// Auto-reset and initially unset, so the server thread blocks until UnRegister calls Set
        /// once.
        /// </summary>
        public static AutoResetEvent _lastClientLeft = new AutoResetEvent(false); 
        static int Main(string[] args)
        {
            bool appStarted;

            // The Global prefix makes the mutex visible across sessions. appStarted comes back
            // false when another process already owns the mutex.
            using (new Mutex(true, @"Global\RapidTest.TestRunner.Single.Mutex",out appStarted))
            {
                if (!appStarted)
                {
                    Console.WriteLine("Other instance detected; aborting.");
              
                    return 2;
                }
            
                TestRunnerServer();

                return 0;
            }
        }

       
        static void TestRunnerServer()
        {
            Logger.Initialize();
            using (ServiceHost host = new ServiceHost(typeof(TestExecuter))) 
            { 
                ServiceDebugBehavior debug = host.Description.Behaviors.Find<ServiceDebugBehavior>();
                if (debug == null)
                {
                    host.Description.Behaviors.Add(new ServiceDebugBehavior() { IncludeExceptionDetailInFaults = true });
                }
                else
                {
                    if (!debug.IncludeExceptionDetailInFaults)
                    {
                        debug.IncludeExceptionDetailInFaults = true;
                    }
                }
                host.Open();
                Console.WriteLine("Server Started");
                _lastClientLeft.WaitOne();
                host.Close();
            }
        }
    }
}
