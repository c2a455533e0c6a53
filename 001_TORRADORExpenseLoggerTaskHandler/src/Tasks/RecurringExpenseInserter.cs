using System;
using System.Collections.Generic;
using System.Linq;
using TORRADOR.ExpenseLogger.DomainModel.Abstract;
using TORRADOR.ExpenseLogger.DomainModel.Concrete.RecurTypes;
using TORRADOR.ExpenseLogger.DomainModel.Entities;
using TORRADOR.Library.Email.Concrete;
using TORRADOR.Library.Test.Attributes;

namespace TORRADOR.ExpenseLogger.TaskHandler.Tasks
{
    [TicketAttribute(Id=16, Summary="Add ability to setup recurring expenses ")]
    public class RecurringExpenseInserter : ITask
    {
        #region Vars
        ISqlRepository m_repo   = null;
        private string m_name;
        private bool   m_enabled;
        #endregion

        #region Properties
        public string Name
        {
            get { return m_name; }
            private set { m_name = value; }
        }

        public bool   Enabled
        {
            get { return m_enabled; }
            private set { m_enabled = value; }
        }
        #endregion

        public RecurringExpenseInserter(string name, bool isEnabled, ISqlRepository repository)
        {
            this.Name                                   = name;
            this.Enabled                                = isEnabled;
            this.m_repo                                 = repository;
        }

        private Expense ConvertRecurringExpenseToExpense(RecurringExpense re)
        {
            return new Expense()
            {
                UserID      = re.UserId,
                ExpenseDate = DateTime.Now,
                Description = re.Description,
                CategoryID  = re.CategoryId,
                Amount      = re.Amount
            };
        }



        #region ITask methods
        /// <summary>
        /// Creates an Expense, dated now, for every enabled recurring expense of every user that
        /// falls due today and has no like expense saved today, so running it more than once on the
        /// same day inserts no duplicates.
        /// </summary>
        public ProcessResult ExecuteTask()
        {
            var result = new ProcessResult(ProcessResult.ECode.Success, "", "");

            if (this.Enabled)
            {
                try
                {
                    var users = m_repo.GetUsers();
                    // Saved today: a later run on the same day does not insert these again.
                    var saved = m_repo.AllExpenses.Where(f=>f.ExpenseDate.Date == DateTime.Now.Date).ToList();

                    // Daily items match every day. Monthly items match on day of month, and an item
                    // on a day the month lacks, such as day 31 in a 30-day month, fires on its last
                    // day. Annual items match day and month, 29 February the same way, and Once
                    // items match the full date.
                    var funcs = new Func<IEnumerable<Expense>>[]
                        {
                            ()=>users.Select(f=>m_repo.GetRecurringExpenses(f, ERecurType.Daily)).SelectMany(e=>e).Where(f=>f.Enabled).Select(f=>ConvertRecurringExpenseToExpense(f)),
                            ()=>users.Select(f=>m_repo.GetRecurringExpenses(f, ERecurType.Monthly)).SelectMany(f=>f).Where(f=>Math.Min(f.ExpenseDate.Day, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month)) == DateTime.Now.Day).Where(f=>f.Enabled).Select(f=>ConvertRecurringExpenseToExpense(f)),
                            ()=>users.Select(f=>m_repo.GetRecurringExpenses(f, ERecurType.Annually)).SelectMany(f=>f).Where(f=>Math.Min(f.ExpenseDate.Day, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month)) == DateTime.Now.Day && f.ExpenseDate.Month == DateTime.Now.Month).Where(f=>f.Enabled).Select(f=>ConvertRecurringExpenseToExpense(f)),
                            ()=>users.Select(f=>m_repo.GetRecurringExpenses(f, ERecurType.Once)).SelectMany(f=>f).Where(f=>f.ExpenseDate.Date == DateTime.Now.Date).Where(f=>f.Enabled).Select(f=>ConvertRecurringExpenseToExpense(f))
                            
                        };

                    // The queries are lazy, so the repository is read while the saves are
                    // happening, one recurrence type at a time.
                    var lists = funcs.SelectMany(f => f());

                    foreach (var item in lists)
                        if (!saved.Any(f=>f.UserID == item.UserID && f.CategoryID == item.CategoryID && f.Description == item.Description && f.Amount == item.Amount))
                            m_repo.SaveExpense(item);
                }
                catch (Exception ex)
                {
                    // Expenses saved before the failure are kept. The run is not rolled back.
                    return new ProcessResult(ProcessResult.ECode.Fail, ex);
                }
            }
            else
            {
                result = new ProcessResult(ProcessResult.ECode.ProcessDisabled, "This task has been disabled", "");
            }
           
            return result;


        }

        #endregion

    }
}
