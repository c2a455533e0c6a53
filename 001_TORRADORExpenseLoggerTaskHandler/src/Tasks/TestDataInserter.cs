/*
 * Adds one random expense, one reminder and one recurring expense for the user named "test" on
 * each run, then pauses for two seconds. The current time and the random seed are fixed when the
 * object is built. Every run of the same instance therefore dates its records identically and
 * reuses that millisecond in its amounts. Any exception ends the run with a Fail result, and
 * records already saved earlier in that run stay in the repository.
 */
using System;
using log4net;
using TORRADOR.ExpenseLogger.DomainModel.Abstract;
using TORRADOR.ExpenseLogger.DomainModel.Entities;
using System.Linq;
using System.Threading;
using TORRADOR.Library.Test.Attributes;

namespace TORRADOR.ExpenseLogger.TaskHandler.Tasks
{
    public class TestDataInserter: ITask
    {
        private static readonly ILog m_log = LogManager.GetLogger(typeof(TestDataInserter));
        private ISqlRepository m_repo;
        private DateTime m_now;
        private Random m_rand;

        public TestDataInserter(string name, bool isEnabled, ISqlRepository repository)
        {
            Name = name;
            Enabled = isEnabled;
            m_repo = repository;
            m_now = DateTime.Now;
            // A millisecond seed gives at most a thousand distinct sequences, so instances built
            // in the same millisecond produce identical random data.
            m_rand = new Random(m_now.Millisecond);
        }

        #region ITask Members

        public string Name { get; private set; }

        public bool Enabled { get; private set; }

        [Ticket(Id = 2, Summary = "Add comprehensive logging for all TORRADOR.* assemblies")]
        public ProcessResult ExecuteTask()
        {
            // An exception is logged and returned as Fail.
            ProcessResult result = new ProcessResult(ProcessResult.ECode.Success, "", "");
            if (Enabled)
            {
                try
                {
                    User user = m_repo.GetUser("test");
                    InsertRandomExpense(user);
                    InsertRandomReminder(user);
                    InsertRandomRecurringExpense(user);
                    // Blocks the calling thread for two seconds after every successful run.
                    Thread.Sleep(2000);
                }
                catch (Exception ex)
                {
                    m_log.Fatal("Fatal error occured. Quiting.", ex);
                    result = new ProcessResult(ProcessResult.ECode.Fail, ex);
                }
            }
            else
                result = new ProcessResult(ProcessResult.ECode.ProcessDisabled, "This task has been disabled", "");
            return result;
        }

        #endregion

        private void InsertRandomExpense(User u)
        {
            m_log.Info("Preparing random expense to be entered");
            // Next(1, 13) yields 1 to 12; the recurring expense's category uses the same range.
            int category = m_rand.Next(1, 13);
            // Numbers the description by counting expenses of any user already dated on m_now's
            // day, so the third expense that day becomes "RI 3".
            int expenseNo = m_repo.AllExpenses.Count(x => x.ExpenseDate.Date == m_now.Date) + 1;
            // Example: with a millisecond of 250 the factor is 4.0, so Next(10) returning 3 gives
            // an amount of 12.00.
            double amount = 0.0;
            // Retries while the product is zero, which happens whenever Next(10) returns 0; a
            // construction millisecond of 0 is taken as 1, so it does not divide by zero.
            while (amount < 0.05)
                amount = (1000.0 / Math.Max(m_now.Millisecond, 1)) * m_rand.Next(10);
            Expense expense = new Expense()
            {
                UserID = u.Id,
                ExpenseDate = m_now,
                Description = string.Format("RI {0} for {1}", expenseNo, m_now.ToString("dd-MMM-yyyy")),
                CategoryID = (short)category,
                Amount = amount
            };
            // The category is fetched only to put its description into the log message, which is
            // built before the save but written after it.
            Category cat = m_repo.GetCategory(expense.CategoryID);
            string msg = string.Format("Added a random expense of ${0:0.00} for category '{1}' for user 'test'",
                                        expense.Amount, cat.Description);
            m_repo.SaveExpense(expense);
            m_log.Info(msg);
            Console.WriteLine(msg);
        }

        private void InsertRandomReminder(User u)
        {
            // A new Guid keeps each description distinct even though every reminder from this
            // instance shares the same date.
            string desc = "RI reminder " + Guid.NewGuid().ToString() + " for user 'test'";
            Reminder r = new Reminder();
            r.Date = m_now;
            r.Description = desc;
            r.SendEmail = false;
            r.UserId = u.Id;
            m_repo.SaveReminder(r);
            m_log.Info("Adding " + desc);
            Console.WriteLine("Adding " + desc);
        }

        private void InsertRandomRecurringExpense(User u)
        {
            string desc = "RI recurring expense " + Guid.NewGuid().ToString() + " for user 'test'";
            RecurringExpense re = new RecurringExpense();
            re.UserId = u.Id;
            re.CategoryId = (short)m_rand.Next(1, 13);
            re.Description = desc;
            re.Enabled = true;
            re.ExpenseDate = m_now;
            // Next(4) picks a recur type from 0 to 3.
            re.RecurType = (byte)m_rand.Next(4);
            // Multiplication runs before %, so a draw of 7 with millisecond 250 gives 1750 % 1000
            // = 750; a draw of 0 gives an amount of 0.
            re.Amount = m_rand.Next(10) * m_now.Millisecond % 1000; // get a random expense amount
            m_repo.SaveRecurringExpense(re);
            m_log.Info("Adding " + desc);
            Console.WriteLine("Adding " + desc);
        }
    }
}
