/*
 * Entry point that runs the configured expense tasks once in a console, runs them on a timer as a
 * Windows service, or installs or uninstalls that service. Main parses the switches into the
 * static Args and then dispatches on the mode. For every mode except Help and Unknown it first
 * calls Init, which builds a Windsor container from the configuration file and fills m_tasks from
 * the resolved TaskArray. Init ends the process if the file is missing or fails to load, so
 * installing and uninstalling also need a valid configuration. WorkerFunction runs each task in
 * order, and the static m_canRun flag gates it so overlapping calls do nothing.
 */
using System;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Castle.Windsor;
using TORRADOR.ExpenseLogger.DomainModel.Abstract;
using TORRADOR.ExpenseLogger.TaskHandler.Tasks;
using log4net;
using TORRADOR.Library.Email.CastleIOC;

namespace TORRADOR.ExpenseLogger.TaskHandler
{
    class Program : ServiceBase
    {
        #region Vars
        readonly ILog             m_log       = LogManager.GetLogger(typeof(Program));
        System.Threading.Timer    m_timer;
        /// <summary>
        /// This stays false until Init succeeds. WorkerFunction clears it for the length of a run,
        /// so a timer tick that arrives mid-run skips that run.
        /// </summary>
        private static volatile bool m_canRun = false;
        #endregion

        #region Properties
        /// <summary>
        /// Only Init assigns this. WorkerFunction runs the tasks in array order.
        /// </summary>
        public ITask[]            m_tasks;
        /// <summary>
        /// This is static so that Main can switch on the parsed mode after the constructor has run.
        /// </summary>
        public static CmdArgs Args { get; private set; }
        #endregion

        #region Helper Methods
        private Program(string[] args)
        {
            Args        = new CmdArgs(args);
            // InstallService and UninstallService look the service up by this same name.
            this.ServiceName = WinSvcInstaller.GetServiceName();
        }

        private void Init()
        {
            m_log.Info("Initialising");

            try
            {
                if (string.IsNullOrEmpty(Args.ConfigFile))
                {
                    m_log.Error("No configuration file specified");
                    Console.WriteLine("\nNo configuration file specified. I do plan to become self-aware and take over the world, but not yet...");
                    Args.ShowHelp();
                    // Exit code 1 ends the process here, so the lines after this never run with an
                    // empty path.
                    Environment.Exit(1);
                }

                m_log.InfoFormat("Reading configuration from: {0}", Args.ConfigFile);

                // start WindsorContainer
                var container = new WindsorContainer(Args.ConfigFile);
                // The selector is added before anything is resolved, so it takes part when
                // TaskArray and its tasks' dependencies are built.
                container.Kernel.AddHandlerSelector(new EmailerHandlerSelector());

                // If the resolved object is not a TaskArray, `as` yields null and the next line
                // throws, which the catch below reports as a configuration failure.
                var taskArray = container.Resolve(typeof(TaskArray)) as TaskArray;
                m_tasks       = taskArray.Tasks;


            }
            catch (Exception ex)
            {
                m_log.Error("TORRADOR.ExpenseLogger.TaskHandler.Program.Init: Unable to process castle configuration", ex);
                Console.WriteLine("Unable to process configuration file. See log file for more details");
                // Any failure while loading the configuration or resolving the tasks ends the
                // process before m_canRun is set.
                Environment.Exit(1);
            }

            m_canRun = true;
        }
        #endregion

        private static void Main(string[] args)
        {
            // log4net is configured from the application configuration before the first log call
            // in the constructor or Init.
            log4net.Config.XmlConfigurator.Configure();

            Program programme = new Program(args);

            switch (Args.Mode)
            {
                case RunMode.Install:
                    programme.Init();
                    programme.InstallService();
                    break;
                case RunMode.Uninstall:
                    programme.Init();
                    programme.UninstallService();
                    break;
                case RunMode.Interactive:
                    m_canRun = true;
                    programme.Init();
                    // All tasks run once, synchronously on the main thread. The null argument
                    // stands for the timer state, which WorkerFunction ignores.
                    programme.WorkerFunction(null);
                    m_canRun = false;
                    break;
                case RunMode.Service:
                    programme.Init();
                    // This blocks until the service stops. The service control manager drives
                    // OnStart and OnStop.
                    ServiceBase.Run(programme);
                    break;
                case RunMode.Help:
                    Args.ShowHelp();
                    break;
                case RunMode.Unknown:
                default:
                    Args.ShowHelp();
                    break;
            }

        }

        protected void InstallService()
        {
            m_log.Info("Installing windows service");

            // If a service with this name already exists, it is uninstalled first so that the
            // install starts from a clean registration.
            var service = ServiceController.GetServices().Where(f=>f.ServiceName == WinSvcInstaller.GetServiceName());
            if (service.Count() != 0)
                UninstallService();

            ManagedInstallerClass.InstallHelper(new string[]
                                                {
                                                    Assembly.GetExecutingAssembly().Location
                                                });

        }

        protected void UninstallService()
        {
            m_log.Info("Uninstalling windows service");

            try
            {
                var controller = new ServiceController(WinSvcInstaller.GetServiceName());
                // The service is brought to Stopped before uninstalling. A StartPending service is
                // first allowed to reach Running and only then sent Stop. WaitForStatus with no
                // timeout waits as long as that takes.
                switch (controller.Status)
                {
                    case ServiceControllerStatus.Stopped:                        break;
                    case ServiceControllerStatus.StopPending:
                        controller.WaitForStatus(ServiceControllerStatus.Stopped);
                        break;
                    case ServiceControllerStatus.StartPending:
                        controller.WaitForStatus(ServiceControllerStatus.Running);
                        controller.Stop();
                        controller.WaitForStatus(ServiceControllerStatus.Stopped);

                        break;
                    default:
                        controller.Stop();
                        controller.WaitForStatus(ServiceControllerStatus.Stopped);
                        break;

                }

                ManagedInstallerClass.InstallHelper(new string[]
                                                    {
                                                        "/u",
                                                        Assembly.GetExecutingAssembly().Location
                                                    });
            }
            catch (InvalidOperationException ex)
            {
                // ServiceController raises InvalidOperationException when the named service does
                // not exist, and that case is recognised by its message text.
                if (ex.Message.Contains("was not found on computer"))
                {
                    Console.WriteLine(WinSvcInstaller.GetServiceName() + " does not exist on this computer");
                    m_log.Error(WinSvcInstaller.GetServiceName() + " does not exist on this computer");
                }
            }

        }

        protected override void OnStart(string[] args)
        {
            m_log.Info("Starting windows service");
            base.OnStart(args);

            // Start the expense logging task
            m_timer = m_timer ?? new Timer(WorkerFunction, null, new TimeSpan(0, 0, 15), new TimeSpan(8, 0, 0));
        }

        protected override void OnStop()
        {
            m_log.Info("Stopping windows service");

            base.OnStop();

            //Stop the expense logging task
            m_timer.Dispose();

        }

        /// <summary>
        /// Timer ticks and interactive mode both call this. sender receives the timer state, which
        /// is always null here.
        /// </summary>
        private void WorkerFunction(object sender)
        {
            //Only run once at any given time
            if (m_canRun)
            {

                m_canRun = false;

                m_log.Info("Running ExpenseLogger tasks");

                foreach (ITask task in m_tasks)
                {
                    var result = task.ExecuteTask();

                    // Fail results are logged as errors along with their details. Every other
                    // code, such as ProcessDisabled, is logged as info with its summary.
                    if (result.Code == ProcessResult.ECode.Fail)
                        m_log.ErrorFormat("{0} failed to run: {1}\nStack Trace:\n{2}", task.Name, result.Summary, result.Details);
                    else
                        m_log.InfoFormat("{0} returned: {1}", task.Name, result.Summary);
                }

                m_log.Info("ExpenseLogger task run complete");

                m_canRun = true;

            }
            GC.Collect();

        }
    }

    public enum RunMode
    {
        Interactive, Service, Install, Uninstall, Help, Unknown
    }
}
