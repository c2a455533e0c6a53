/*
 * Runs RecurringExpenseInserter and RemindersSender directly against SqlRepository on the test
 * database, with SmtpEmailer sending to a netDumbster server on port 2525. xUnit builds a new
 * instance for each test, so the constructor resets the tables and the reminders timestamp before
 * each one. Helpers then seed rows for the user 'test', and the assertions read back expenses or
 * received mail.
 */
using System;
using System.IO;
using System.Linq;
using netDumbster.smtp;
using TORRADOR.ExpenseLogger.DomainModel.Abstract;
using TORRADOR.ExpenseLogger.DomainModel.Concrete;
using TORRADOR.ExpenseLogger.DomainModel.Concrete.RecurTypes;
using TORRADOR.ExpenseLogger.DomainModel.Concrete.ReminderSettings;
using TORRADOR.ExpenseLogger.DomainModel.Entities;
using TORRADOR.ExpenseLogger.TaskHandler.Tasks;
using TORRADOR.Library.Email.Concrete;
using Xunit;

namespace TORRADOR.ExpenseLogger.TaskHandler.Tests
{
    /// <summary>
    /// The rules of the tasks, run on the real repository and the test database.
    /// </summary>
    public class TaskTests
    {
        private readonly SqlRepository m_repo = new SqlRepository(TestDb.ConnectionString);
        private readonly int m_userId;

        public TaskTests()
        {
            TestDb.Reset();
            // Reset truncates only the task tables, so the user 'test' is still there to look up.
            m_userId = m_repo.GetUser("test").Id;
        }

        private void SaveRecurringExpense(string description, ERecurType type, DateTime date, bool enabled = true)
        {
            m_repo.SaveRecurringExpense(new RecurringExpense { UserId = m_userId, CategoryId = 1, Description = description, Enabled = enabled, ExpenseDate = date, RecurType = (byte)type, Amount = 10 });
        }

        /// <summary>
        /// Date keeps the current time of day; the description only labels the row.
        /// </summary>
        private void SaveReminder(int daysAhead, bool sendEmail = true)
        {
            m_repo.SaveReminder(new Reminder { UserId = m_userId, Date = DateTime.Now.AddDays(daysAhead), Description = "in " + daysAhead + " days", SendEmail = sendEmail });
        }

        private RemindersSender NewRemindersSender()
        {
            return new RemindersSender("RemindersSender", true, m_repo, new SmtpEmailer("localhost", 2525, "expenselogger@localhost"));
        }

        /// <summary>
        /// Builds the subject that RemindersSender is expected to send for a reminder daysAhead
        /// from today.
        /// </summary>
        private static string Subject(int daysAhead)
        {
            return "ExpenseLogger System: Reminder for " + DateTime.Now.AddDays(daysAhead).ToString("dd-MMM-yyyy");
        }

        [Fact]
        public void RecurringExpensesAreInsertedWhenEnabledAndDueToday()
        {
            DateTime now = DateTime.Now;
            SaveRecurringExpense("daily, yesterday", ERecurType.Daily, now.AddDays(-1));
            // January has 31 days, so this date is valid for any current day of the month, and it
            // shares only the day with today.
            SaveRecurringExpense("monthly, same day", ERecurType.Monthly, new DateTime(2000, 1, now.Day));
            SaveRecurringExpense("monthly, other day", ERecurType.Monthly, now.AddDays(-1));
            SaveRecurringExpense("annually, same day and month", ERecurType.Annually, now.AddYears(-4));
            SaveRecurringExpense("annually, other month", ERecurType.Annually, now.AddMonths(-1));
            SaveRecurringExpense("once, today", ERecurType.Once, now);
            // Left out of the expected list below: a Once entry in another year is not inserted.
            SaveRecurringExpense("once, other year", ERecurType.Once, now.AddYears(-4));
            SaveRecurringExpense("once, today, disabled", ERecurType.Once, now, false);

            var inserter = new RecurringExpenseInserter("RecurringExpenseInserter", true, m_repo);

            Assert.Equal(ProcessResult.ECode.Success, inserter.ExecuteTask().Code);
            // A second run on the same day inserts nothing more.
            Assert.Equal(ProcessResult.ECode.Success, inserter.ExecuteTask().Code);
            // Sorted, so the expected descriptions are given in alphabetical order; the disabled
            // row and the rows off their date are absent.
            Assert.Equal(new[] { "annually, same day and month", "daily, yesterday", "monthly, same day", "once, today" },
                         m_repo.AllExpenses.Select(e => e.Description).OrderBy(d => d));
        }

        [Fact]
        public void DisabledRecurringExpenseInserterInsertsNothing()
        {
            SaveRecurringExpense("once, today", ERecurType.Once, DateTime.Now);

            // Passing false as the second constructor argument disables the task, so it reports
            // ProcessDisabled and leaves the due entry uninserted.
            var result = new RecurringExpenseInserter("RecurringExpenseInserter", false, m_repo).ExecuteTask();

            Assert.Equal(ProcessResult.ECode.ProcessDisabled, result.Code);
            Assert.Empty(m_repo.AllExpenses);
        }

        [Theory]
        [InlineData(EReminderDays.NoReminders, new[] { 0 })]
        [InlineData(EReminderDays.In4Days, new[] { 0, 4 })]
        [InlineData(EReminderDays.InAWeek, new[] { 0, 7 })]
        public void RemindersAreMailedForTodayAndReminderDaysAheadWhenSendEmailIsSet(EReminderDays reminderDays, int[] mailedDaysAhead)
        {
            // Sets reminder_days on the user row directly, because the repository has no save for
            // user options.
            TestDb.Execute("UPDATE users SET reminder_days = @p0 WHERE id = @p1", (short)reminderDays, m_userId);
            // Due today but with SendEmail false, so it must not be mailed in any of the cases.
            SaveReminder(0, false);
            foreach (int daysAhead in new[] { 0, 2, 4, 7 })
                SaveReminder(daysAhead);

            using (var smtp = SimpleSmtpServer.Start(2525))
            {
                var result = NewRemindersSender().ExecuteTask();

                Assert.Equal(ProcessResult.ECode.Success, result.Code);
                // Traced for In4Days: reminders exist 0, 2, 4 and 7 days ahead, and only the ones
                // for today and exactly 4 days ahead are mailed. The one 2 days ahead, inside the
                // window, is not mailed. The today reminder without SendEmail adds no mail.
                Assert.Equal(mailedDaysAhead.Select(Subject).OrderBy(s => s), smtp.ReceivedEmail.Select(m => m.Subject).OrderBy(s => s));
            }
        }

        [Fact]
        public void RemindersAreMailedAtMostOnceACalendarDay()
        {
            SaveReminder(0);
            var sender = NewRemindersSender();

            using (var smtp = SimpleSmtpServer.Start(2525))
            {
                // The second run on the same calendar day sends nothing new.
                sender.ExecuteTask();
                sender.ExecuteTask();
                Assert.Equal(1, smtp.ReceivedEmailCount);

                // Backdating the timestamp file by a day, in the format written here, makes the
                // next run treat today as not yet handled, so it mails the reminder again.
                File.WriteAllText(TestDb.ReminderTimestamp, DateTime.Now.AddDays(-1).ToString("dd-MMM-yyyy hh:mm:ss"));
                sender.ExecuteTask();
                Assert.Equal(2, smtp.ReceivedEmailCount);
            }
        }
    }
}
