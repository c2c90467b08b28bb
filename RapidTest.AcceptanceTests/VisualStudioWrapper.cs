/*
 * Wraps one Visual Studio automation (DTE) instance created on construction, and retries its COM
 * calls because a busy IDE throws COMException. Most operations share one pattern: try, sleep one
 * second after each COMException, and give up after MaxRetries further attempts. Depending on the
 * method, giving up means rethrowing, returning null or returning silently. Callers set
 * SolutionFile before OpenSolution. The process-ID snapshot taken at construction lets
 * KillInstance end only IDE processes started afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using EnvDTE;
using EnvDTE80;

namespace RapidTest.AcceptanceTests
{
    public class VisualStudioWrapper
    {
        public VisualStudioWrapper()
        {
            Console.WriteLine(string.Format("{0:dd-MM-yy H:mm:ss}: Opening New Studio", DateTime.Now));
            // Devenv processes already running are recorded before launching, so KillInstance
            // leaves them alone.
            ActiveVSApps = GetActiveVSApps();

            int triesLeft = 0;
            while (true)
            {
                try
                {
                    dte = (DTE)Activator.CreateInstance(Type.GetTypeFromProgID("VisualStudio.DTE.10.0"));
                    break;
                }
                catch (COMException)
                {
                    Console.WriteLine("Failed to open IDE Retring");
                    Thread.Sleep(1000);
                    // triesLeft counts up from 0. Failures one to three increment it and the
                    // fourth rethrows, so creation is attempted four times with a one-second pause
                    // after each failure.
                    if (triesLeft < MaxRetries)
                        triesLeft++;
                    else
                    {
                        Console.WriteLine("Fatal Error.(IDE open)");
                        throw;
                    }
                }
            }
        }

        private int MaxRetries  
        {
            get { return 3; }
        }

        public DTE dte { get; private set; }
        private List<int> ActiveVSApps { get; set; }
        public string SolutionFile { get; set; }

        public void OpenSolution()
        {
            Console.WriteLine(string.Format("{0:dd-MM-yy H:mm:ss}: Open solution {1}", DateTime.Now, SolutionFile));
            int triesLeft = 0;
            while (true)
            {
                try
                {
                    dte.Solution.Open(SolutionFile);
                }
                catch (COMException e)
                {
                    Console.WriteLine("Failed to open solution Retring: " + e.Message);
                    Thread.Sleep(1000);
                    if (triesLeft < MaxRetries)
                        triesLeft++;
                    else
                    {
                        Console.WriteLine("Fatal Error.(Solution open)");
                        throw;
                    }
                    continue;
                }
                break;
            }

            // Open can return before the solution is loaded, so IsOpen is polled. A false result
            // is polled again at once without counting. Only a COMException sleeps and counts
            // toward the limit, and the fourth one is rethrown.
            triesLeft = 0;
            while (true)
            {
                try
                {
                    if (dte.Solution.IsOpen) { break; }
                }
                catch(COMException)
                {
                    Thread.Sleep(1000);
                    if (triesLeft < MaxRetries)
                        triesLeft++;
                    else
                        throw;
                }
            }
        }

        public void CloseSolution()
        {
            Console.WriteLine(string.Format("{0:dd-MM-yy H:mm:ss}: Closing solution", DateTime.Now));
            int triesLeft = 0;
            while (true)
            {
                try
                {
                    // Passing false closes without saving, so edits not already saved are
                    // discarded.
                    dte.Solution.Close(false);
                }
                catch (COMException)
                {
                    Console.WriteLine("Failed to close solution Retring");
                    Thread.Sleep(1000);
                    
                    // Unlike opening, a failing close gives up silently after four attempts, and
                    // so does the following IsOpen poll.
                    if (triesLeft < MaxRetries)
                        triesLeft++;
                    else
                        return;

                    continue;
                }
                break;
            }

            triesLeft = 0;
            while (true)
            {
                try
                {
                    if (!dte.Solution.IsOpen) { break; }
                }
                catch (COMException)
                {
                    Thread.Sleep(1000);
                    if (triesLeft < MaxRetries)
                        triesLeft++;
                    else
                        return;
                }
            }

        }

        /// <summary>
        /// Shared retry helper. The action is run again after each COMException with a one-second
        /// pause, and after four failures the method returns without an error. Other exception
        /// types are not caught.
        /// </summary>
        private void RunDTECommand(string commandName, Action actionToRun)
        {
            Console.WriteLine("{0:dd-MM-yy H:mm:ss}: {1}", DateTime.Now, commandName);
            int triesLeft = 0;
            while (true)
            {
                try
                {
                    actionToRun();
                    break;
                }
                catch (COMException)
                {

                    Console.WriteLine("Failed {0} - Retring", commandName);
                    Thread.Sleep(1000);
                    if (triesLeft < MaxRetries)
                        triesLeft++;
                    else
                        return;
                    continue;
                }
            }
        }


        public AddIn GetRapidDevAddin()
        {
            AddIns addins = dte.AddIns;
            // The add-in collection is 1-based, hence i + 1. The first add-in whose name contains
            // Rapid is returned, or null if none does.
            for (int i = 0; i < addins.Count; i++)
            {
                if (addins.Item(i + 1).Name.Contains("Rapid"))
                {
                    return addins.Item(i + 1);
                }
            }
            return null;
        }

        public void CompileSolution()
        {
            Console.WriteLine(string.Format("{0:dd-MM-yy H:mm:ss}: Compiling solution", DateTime.Now));
            int triesLeft = 0;
            while (true)
            {
                try
                {
                    // The debug configuration is activated before each build. Build(true) waits
                    // for the build to finish, so the Build pane and LastBuildInfo are complete
                    // when this returns.
                    dte.Solution.SolutionBuild.SolutionConfigurations.Item("debug").Activate();
                    dte.Solution.SolutionBuild.Build(true);
                    break;
                }
                catch (COMException)
                {

                    Console.WriteLine("Failed to compile solution Retring");
                    Thread.Sleep(1000);
                    if (triesLeft < MaxRetries)
                        triesLeft++;
                    else
                        return;
                    continue;
                }
            }
        }

        internal void RunCommand(string commandName)
        {
            RunDTECommand(string.Format("Running command {0}", commandName), 
                          () =>
                              {
                                  AddIn addin = GetRapidDevAddin();

                                  // The command name is the add-in's ProgID and the command joined
                                  // by a dot, so ProgID Foo.Connect and RapidReset give
                                  // Foo.Connect.RapidReset. The add-in is looked up again on each
                                  // attempt.
                                  dte.ExecuteCommand(string.Format("{0}.{1}", addin.ProgID, commandName), "");
                              });
        }

        public Document OpenFileInStudio(string fileName)
        {
             
            Console.WriteLine(string.Format("{0:dd-MM-yy H:mm:ss}: Opening File {1}", DateTime.Now, fileName));
            

            int triesLeft = 0;
            while (true)
            {
                try
                {
                    Window window = dte.OpenFile(EnvDTE.Constants.vsViewKindTextView, fileName);
                    // Focusing the window makes the opened file the DTE's ActiveDocument, which is
                    // what is returned. After four failures the result is null.
                    window.SetFocus();
                    return dte.ActiveDocument;
                }
                catch (COMException )
                {
                    Console.WriteLine("Failed to open file Retring");
                    Thread.Sleep(1000);
                    if (triesLeft < MaxRetries)
                        triesLeft++;
                    else
                        return null;
                    continue;
                }
            }
        }

        public Projects GetProjects()
        {
            Console.WriteLine(string.Format("{0:dd-MM-yy H:mm:ss}: Gettting Projects", DateTime.Now));

            int triesLeft = 0;
            while (true)
            {
                try
                {
                    // Returns null after four failed reads.
                    Projects projects = dte.Solution.Projects;
                    return projects;
                }
                catch (COMException)
                {
                    Console.WriteLine("Failed to Get Projects");
                    Thread.Sleep(1000);
                    if (triesLeft < MaxRetries)
                        triesLeft++;
                    else
                        return null;
                    continue;
                }
            }

        }

        private List<int> GetActiveVSApps()
        {
            List<int> res = new List<int>();
            foreach (Process p in Process.GetProcesses())
            {
                // The name is compared in lower case, so any capitalization of the process name
                // matches.
                if (p.ProcessName.ToLower() == "devenv")
                {
                    res.Add(p.Id);
                }
            }

            return res;
        }

        public void KillInstance()
        {
            Console.WriteLine(string.Format("{0:dd-MM-yy H:mm:ss}: Killing IDE", DateTime.Now));
            foreach (int VSApp in GetActiveVSApps())
            {
                // Only processes absent from the construction-time snapshot are killed.
                // ArgumentException is ignored for a process that has already exited, and
                // Win32Exception for one that cannot be terminated.
                if (!ActiveVSApps.Exists(processid => processid == VSApp))
                {
                    try
                    {
                        Console.WriteLine("Killing IDE: " + VSApp);
                        Process.GetProcessById(VSApp).Kill();
                    }
                    catch (ArgumentException)
                    {
                    }
                    catch (Win32Exception )
                    {
                    }
                }
            }
        }



        public void CloseStudio()
        {
            try
            {
                Console.WriteLine(string.Format("{0:dd-MM-yy H:mm:ss}: Closing Studio", DateTime.Now));
                // Any error from Quit is swallowed, so closing never fails the caller.
                dte.Quit();
            }
            catch { }
        }

        private void WaitUntilCommandAvailable(Command command)
        {
            // Polls once a second, with no time limit, until the command reports that it is
            // available.
            while (true)
            {
                try
                {
                    if (command.IsAvailable) return;
                    Thread.Sleep(1000);
                }
                catch 
                {
                    // After study of MSDN found out that when VS is busy COMExecpetion is thrown.
                    // So we need to catch it and just continue to wait.
                    Thread.Sleep(1000);
                }
                
            }
        }

    }
}
