/*
 * Registers the task handler as an automatically started, delayed Windows service running under
 * LocalSystem, found by installer tooling through RunInstaller. The service name carries the
 * assembly's major and minor version. During Install the service's command line is rewritten to
 * add the switches and config file path that make the program start in service mode.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace TORRADOR.ExpenseLogger.TaskHandler
{
    [RunInstaller(true)]
    public class WinSvcInstaller : Installer
    {
        private const string SERVICENAMEPREFIX = "ExpenseLogger Task Handler";

        private ServiceProcessInstaller m_procInstaller;
        private ServiceInstaller m_svcInstaller;

        public ServiceProcessInstaller SvcProcInstaller
        {
            get { return m_procInstaller; }
        }

        public ServiceInstaller SvcInstaller
        {
            get { return m_svcInstaller; }
        }

        public WinSvcInstaller()
        {
            m_procInstaller = new ServiceProcessInstaller();
            m_svcInstaller = new ServiceInstaller();

            m_procInstaller.Account = ServiceAccount.LocalSystem;

            m_svcInstaller.DisplayName = GetServiceName();
            m_svcInstaller.StartType = ServiceStartMode.Automatic;
            m_svcInstaller.DelayedAutoStart = true;
            m_svcInstaller.Description = "Handles creation of test data, sending reminder emails and creating recurring expenses";
            m_svcInstaller.ServiceName = GetServiceName();

            Installers.Add(m_procInstaller);
            Installers.Add(m_svcInstaller);
        }

        /// <summary>
        /// For assembly version 2.3.x.y this returns "ExpenseLogger Task Handler 2.3", so builds
        /// differing only in build or revision share one service name.
        /// </summary>
        public static string GetServiceName()
        {
            Version ver = Assembly.GetExecutingAssembly().GetName().Version;
            return string.Format("{0} {1}.{2}", SERVICENAMEPREFIX, ver.Major, ver.Minor);
        }
        
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            // assemblypath becomes the command line stored for the service, so the executable path
            // is quoted unless it already starts with a quote, and the switches follow it.
            StringBuilder _sb = new StringBuilder(Context.Parameters["assemblypath"]);
            if (_sb[0] != '"')
            {
                _sb.Insert(0, '"');
                _sb.Append('"');
            }
            _sb.Append(" --service");
            _sb.Append(" --configfile");
            // The config file path is quoted so a path with spaces stays one argument.
            _sb.Append(" \"" + Program.Args.ConfigFile + "\"");
            Context.Parameters["assemblypath"] = _sb.ToString();
            base.Install(stateSaver);
        }
    }
}
