// Stand-in for Visual Studio 2010's devenv.exe: loads the RapidTest add-in as Visual Studio does
// after startup, opens the solution it is given, performs the host actions given after it, and
// unloads the add-in at the end.
//
//   mono devenv.exe <solution.sln> [build] [change:<file>:<line>] [command:<name>] [close] [open] ...
using System;
using Extensibility;
using RapidTest.Addin;

namespace VisualStudio
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: devenv.exe <solution.sln> [build] [change:<file>:<line>] [command:<name>] [close] [open]");
                return 2;
            }

            var devEnv = new DevEnv(args[0]);
            var addin = new Connect();
            Array custom = new object[0];
            CallAddin("OnConnection", () => addin.OnConnection(devEnv.Dte, ext_ConnectMode.ext_cm_AfterStartup, devEnv.AddIn, ref custom));

            devEnv.OpenSolution();
            for (int i = 1; i < args.Length; i++)
            {
                string[] parts = args[i].Split(':');
                switch (parts[0])
                {
                    case "build":
                        devEnv.Build();
                        break;
                    case "change":
                        devEnv.ChangeLine(parts[1], int.Parse(parts[2]));
                        break;
                    case "command":
                        CallAddin(args[i], () => devEnv.RunCommand(addin, parts[1]));
                        break;
                    case "close":
                        devEnv.CloseSolution();
                        break;
                    case "open":
                        devEnv.OpenSolution();
                        break;
                    default:
                        Console.WriteLine("Unknown action " + args[i]);
                        return 2;
                }
            }

            CallAddin("OnDisconnection", () => addin.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom));
            return 0;
        }

        /// <summary>Visual Studio reports an add-in's failure and goes on.</summary>
        private static void CallAddin(string what, Action call)
        {
            try
            {
                call();
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format("The add-in failed in {0}: {1}", what, e.Message));
            }
        }
    }
}
