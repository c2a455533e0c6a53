/*
 * Starts the built task handler as a child process under mono or mono-service, in the program's
 * own folder. The tests check its printed output and exit code, the rows it leaves in the test
 * database, and the mail that a local SMTP server on port 2525 catches. Tests that touch data call
 * TestDb.Reset first, so the counts start from empty task tables.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using netDumbster.smtp;
using TORRADOR.ExpenseLogger.DomainModel.Concrete;
using TORRADOR.ExpenseLogger.DomainModel.Entities;
using Xunit;

namespace TORRADOR.ExpenseLogger.TaskHandler.Tests
{
    /// <summary>
    /// The built program, started as the README starts it.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Reads all of standard output before WaitForExit, because a child blocked on a full
        /// redirected pipe would otherwise never exit.
        /// </summary>
        private static string Run(string arguments, out int exitCode)
        {
            using (var process = TestDb.Start("mono", "\"" + TestDb.Exe + "\" " + arguments))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
                return output;
            }
        }

        [Fact]
        public void HelpAndUnknownSwitchPrintTheUsage()
        {
            int exitCode;
            Assert.Contains("--configfile or -c", Run("--help", out exitCode));
            Assert.Equal(0, exitCode);

            // For an unknown switch only the messages are checked, not the exit code.
            string output = Run("-x", out exitCode);
            Assert.Contains("Unknown switch: -x", output);
            Assert.Contains("--configfile or -c", output);
        }

        [Fact]
        public void InitExitsWithoutAConfigFileOrWithOneItCannotProcess()
        {
            int exitCode;
            string output = Run("", out exitCode);
            Assert.Equal(1, exitCode);
            Assert.Contains("No configuration file specified", output);
            Assert.Contains("--configfile or -c", output);

            // Etc/schema.sql exists but is not a configuration, so this covers the failure after a
            // file was given, unlike the empty run above.
            Assert.Contains("Unable to process configuration file", Run("-c Etc/schema.sql", out exitCode));
            Assert.Equal(1, exitCode);
        }

        [Fact]
        public void InteractiveRunSavesTestDataAndMailsTodaysReminder()
        {
            TestDb.Reset();
            var repo = new SqlRepository(TestDb.ConnectionString);
            // A reminder for today with SendEmail set; it is the only one the run should mail.
            repo.SaveReminder(new Reminder { UserId = repo.GetUser("test").Id, Date = DateTime.Now, Description = "Pay the rent", SendEmail = true });

            // The run is expected to mail to this port, so the server must be listening before the
            // program starts.
            using (var smtp = SimpleSmtpServer.Start(2525))
            {
                int exitCode;
                string output = Run("-c Etc/TaskHandler.xml", out exitCode);

                Assert.Equal(0, exitCode);
                Assert.Contains("RemindersSender returned", output);
                // The random expense, and the recurring expense just added, which falls due today.
                Assert.Equal(2, repo.AllExpenses.Count());
                // The reminder saved above plus one that the run itself adds.
                Assert.Equal(2, TestDb.Count("reminders"));
                Assert.Equal(1, TestDb.Count("recurring_expenses"));
                var mail = Assert.Single(smtp.ReceivedEmail);
                Assert.Equal("ExpenseLogger System: Reminder for " + DateTime.Now.ToString("dd-MMM-yyyy"), mail.Subject);
                Assert.Contains("Hello test,", mail.MessageParts[0].BodyData);
                Assert.Contains("Pay the rent", mail.MessageParts[0].BodyData);
            }
        }

        [Fact]
        public void ServiceUnderMonoServiceRunsTheTasksAndStopsOnSigterm()
        {
            TestDb.Reset();
            // A unique lock file keeps mono-service from finding a lock left by an earlier or
            // concurrent run.
            string lockFile = Path.Combine(Path.GetTempPath(), "taskhandler-" + Guid.NewGuid() + ".lock");
            using (var service = TestDb.Start("mono-service", "--debug -l:" + lockFile + " \"" + TestDb.Exe + "\" --service --configfile Etc/TaskHandler.xml"))
            {
                // The timer first fires 15 seconds after OnStart.
                var deadline = DateTime.Now.AddSeconds(90);
                // Polls every half second until the run's two expenses appear or 90 seconds pass;
                // the counts are asserted only after the service has stopped.
                while (TestDb.Count("expenses") < 2 && DateTime.Now < deadline)
                    Thread.Sleep(500);

                using (var kill = Process.Start("kill", "-TERM " + service.Id))
                    kill.WaitForExit();
                // Kill only makes sure no process outlives the test; ended still records that
                // SIGTERM alone did not stop it, and the assert below then fails.
                bool ended = service.WaitForExit(30000);
                if (!ended)
                    service.Kill();

                Assert.True(ended);
                Assert.Contains("Stopping windows service", service.StandardOutput.ReadToEnd());
            }
            Assert.Equal(2, TestDb.Count("expenses"));
            // No reminder is saved beforehand here, so the single row is the one the run adds.
            Assert.Equal(1, TestDb.Count("reminders"));
            Assert.Equal(1, TestDb.Count("recurring_expenses"));
        }
    }
}
