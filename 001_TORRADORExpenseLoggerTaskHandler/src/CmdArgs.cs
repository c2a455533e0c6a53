/*
 * Turns command-line switches into a run mode and an optional configuration file path that Program
 * reads from its static Args. Switches are matched without regard to case and processed left to
 * right, so the last mode switch given wins. An unrecognised switch prints a notice and sets
 * Unknown, which a later mode switch can still overwrite.
 */
using System;

namespace TORRADOR.ExpenseLogger.TaskHandler
{
    public class CmdArgs
    {
        #region Vars
        private string _configFile;
        private RunMode _mode;
        #endregion
        #region Properties
        public string ConfigFile { get { return _configFile; } set { _configFile = value; } }
        public RunMode Mode { get { return _mode; } set { _mode = value; } }
        #endregion

        public CmdArgs(string[] args)
        {

            // With no arguments the mode stays Interactive and ConfigFile stays empty, which Init
            // treats as a missing configuration.
            Mode = RunMode.Interactive;
            ConfigFile = string.Empty;

            for (int i = 0; i < args.Length; i++)
            {
                var arg = args[i];

                // Lower-casing makes "-S" and "--SERVICE" select Service just as the lower-case
                // forms do.
                switch (arg.ToLower())
                {
                    case "-c":
                    case "--configfile":
                        // Reads the following argument as the path and skips it. If -c is the last
                        // argument, no path is read and Init reports the missing file. A relative
                        // path is resolved against the current directory.
                        if (i + 1 < args.Length) ConfigFile = System.IO.Path.GetFullPath(args[++i]);
                        break;
                    case "-i":
                    case "--install":
                        Mode = RunMode.Install;
                        break;

                    case "-u":
                    case "--uninstall":
                        Mode = RunMode.Uninstall;
                        break;

                    case "-s":
                    case "--service":
                        Mode = RunMode.Service;
                        break;
                    case "-h":
                    case "--help":
                        Mode = RunMode.Help;
                        break;

                    default:
                        System.Console.WriteLine("\nUnknown switch: " + arg);
                        // A later mode switch overwrites Unknown: "-x -s" ends in Service, while
                        // "-s -x" ends in Unknown and Main shows help.
                        Mode = RunMode.Unknown;
                        break;

                }
            }


        }

        /// <summary>
        /// Main calls this for the Help and Unknown modes, and Init calls it before exiting when no
        /// configuration file was given.
        /// </summary>
        public void ShowHelp()
        {
            Console.WriteLine("\nUsage:");
            Console.WriteLine("--configfile or -c\tCastle Windsor configuration file to use. Normally in \n\t\t\tEtc folder of ExpenseLogger");
            Console.WriteLine("--service or -s\t\tRun as a windows service");
            Console.WriteLine("--install or -i\t\tInstall this utility as a windows service");
            Console.WriteLine("--uninstall or -u\tUninstall this utility as a windows service");
            Console.WriteLine("--help or -h\t\tDisplay this help\n");

        }

    }
}
