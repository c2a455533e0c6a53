using System;
using System.Collections.Generic;
using TORRADOR.ExpenseLogger.DomainModel.Concrete.RecurTypes;
using TORRADOR.ExpenseLogger.DomainModel.Entities;

namespace TORRADOR.ExpenseLogger.DomainModel.Abstract
{
    /// <summary>
    /// Reads and saves the ExpenseLogger data the tasks work on.
    /// </summary>
    public interface ISqlRepository
    {
        #region Properties
        IEnumerable<Expense> AllExpenses { get; }
        #endregion

        #region Methods
        IEnumerable<User> GetUsers();

        /// <summary>
        /// Returns null when no user has that name.
        /// </summary>
        User GetUser(string name);

        UserOption GetUserOptions(int userId);

        /// <summary>
        /// The user's reminders that fall on the calendar day of date, whatever their SendEmail.
        /// </summary>
        IEnumerable<Reminder> GetReminders(DateTime date, User user);

        IEnumerable<RecurringExpense> GetRecurringExpenses(User user, ERecurType recurType);

        Category GetCategory(short id);

        void SaveExpense(Expense expense);

        void SaveReminder(Reminder reminder);

        void SaveRecurringExpense(RecurringExpense recurringExpense);
        #endregion
    }
}
