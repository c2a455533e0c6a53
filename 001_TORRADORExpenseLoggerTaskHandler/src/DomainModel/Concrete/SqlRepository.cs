/*
 * Maps each repository member onto one SQL statement. The member supplies the text, its values in
 * @p order and, for reads, a delegate that builds an entity from the columns by ordinal. Query or
 * Execute pass these to Run, which binds and executes them. Because the delegates read by
 * position, each SELECT list and its delegate must keep the same column order. The class holds
 * only the connection string, so separate calls share no state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Npgsql;
using TORRADOR.ExpenseLogger.DomainModel.Abstract;
using TORRADOR.ExpenseLogger.DomainModel.Concrete.RecurTypes;
using TORRADOR.ExpenseLogger.DomainModel.Concrete.ReminderSettings;
using TORRADOR.ExpenseLogger.DomainModel.Entities;

namespace TORRADOR.ExpenseLogger.DomainModel.Concrete
{
    /// <summary>
    /// ISqlRepository over the ExpenseLogger PostgreSQL database (Etc/schema.sql). Every call opens
    /// its own connection and reads all its rows before it returns, so a caller may save while it
    /// still enumerates what a query gave it.
    /// </summary>
    public class SqlRepository : ISqlRepository
    {
        #region Vars
        /// <summary>
        /// The only state the class keeps; Run builds a new connection from it on each call.
        /// </summary>
        private readonly string m_connectionString;
        #endregion

        public SqlRepository(string connectionString)
        {
            m_connectionString = connectionString;
        }

        #region Queries
        /// <summary>
        /// Runs the query again on every access and returns every expense row of every user,
        /// unfiltered and with no ORDER BY.
        /// </summary>
        public IEnumerable<Expense> AllExpenses
        {
            get
            {
                return Query("SELECT user_id, expense_date, description, category_id, amount FROM expenses",
                             r => new Expense { UserID = r.GetInt32(0), ExpenseDate = r.GetDateTime(1), Description = r.GetString(2), CategoryID = r.GetInt16(3), Amount = r.GetDouble(4) });
            }
        }

        /// <summary>
        /// Ordered by id, so repeated calls list the users in the same order.
        /// </summary>
        public IEnumerable<User> GetUsers()
        {
            return Query("SELECT id, name, email FROM users ORDER BY id", ReadUser);
        }

        /// <summary>
        /// Returns null when no row matches, because FirstOrDefault of an empty list gives the
        /// default of a reference type; if several users share the name, the row the database
        /// returns first wins.
        /// </summary>
        public User GetUser(string name)
        {
            return Query("SELECT id, name, email FROM users WHERE name = @p0", ReadUser, name).FirstOrDefault();
        }

        /// <summary>
        /// Reads reminder_days as a 16-bit integer and casts it to EReminderDays without a check,
        /// so for example a stored 3 becomes a value that matches no named member. Returns null
        /// when no user has that id.
        /// </summary>
        public UserOption GetUserOptions(int userId)
        {
            return Query("SELECT reminder_days FROM users WHERE id = @p0",
                         r => new UserOption { ReminderDays = (EReminderDays)r.GetInt16(0) }, userId).FirstOrDefault();
        }

        /// <summary>
        /// Casting reminder_date to date and passing date.Date compares calendar days only, so a
        /// reminder at 23:30 matches a date argument of 08:00 on the same day. user.Id is read
        /// before the query runs, so user must not be null.
        /// </summary>
        public IEnumerable<Reminder> GetReminders(DateTime date, User user)
        {
            return Query("SELECT id, user_id, reminder_date, description, send_email FROM reminders WHERE user_id = @p0 AND reminder_date::date = @p1 ORDER BY id",
                         r => new Reminder { Id = r.GetInt32(0), UserId = r.GetInt32(1), Date = r.GetDateTime(2), Description = r.GetString(3), SendEmail = r.GetBoolean(4) },
                         user.Id, date.Date);
        }

        /// <summary>
        /// The enum is sent as a short, and recur_type is read back with GetInt16 and narrowed to
        /// byte. This matches how SaveRecurringExpense writes it. The row id is used only for
        /// ordering and is not read into the entity.
        /// </summary>
        public IEnumerable<RecurringExpense> GetRecurringExpenses(User user, ERecurType recurType)
        {
            return Query("SELECT user_id, category_id, description, enabled, expense_date, recur_type, amount FROM recurring_expenses WHERE user_id = @p0 AND recur_type = @p1 ORDER BY id",
                         r => new RecurringExpense { UserId = r.GetInt32(0), CategoryId = r.GetInt16(1), Description = r.GetString(2), Enabled = r.GetBoolean(3), ExpenseDate = r.GetDateTime(4), RecurType = (byte)r.GetInt16(5), Amount = r.GetDouble(6) },
                         user.Id, (short)recurType);
        }

        /// <summary>
        /// Returns null when no category has the id; only the description is loaded, so the
        /// returned Category carries no id.
        /// </summary>
        public Category GetCategory(short id)
        {
            return Query("SELECT description FROM categories WHERE id = @p0", r => new Category { Description = r.GetString(0) }, id).FirstOrDefault();
        }
        #endregion

        #region Saves
        public void SaveExpense(Expense expense)
        {
            Execute("INSERT INTO expenses (user_id, expense_date, description, category_id, amount) VALUES (@p0, @p1, @p2, @p3, @p4)",
                    expense.UserID, expense.ExpenseDate, expense.Description, expense.CategoryID, expense.Amount);
        }

        /// <summary>
        /// Reminder.Id is not written, so whatever the caller set there is ignored.
        /// </summary>
        public void SaveReminder(Reminder reminder)
        {
            Execute("INSERT INTO reminders (user_id, reminder_date, description, send_email) VALUES (@p0, @p1, @p2, @p3)",
                    reminder.UserId, reminder.Date, reminder.Description, reminder.SendEmail);
        }

        /// <summary>
        /// RecurType is widened to short so that it is sent as the same 16-bit type that
        /// GetRecurringExpenses reads back.
        /// </summary>
        public void SaveRecurringExpense(RecurringExpense recurringExpense)
        {
            Execute("INSERT INTO recurring_expenses (user_id, category_id, description, enabled, expense_date, recur_type, amount) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                    recurringExpense.UserId, recurringExpense.CategoryId, recurringExpense.Description, recurringExpense.Enabled,
                    recurringExpense.ExpenseDate, (short)recurringExpense.RecurType, recurringExpense.Amount);
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Shared by GetUsers and GetUser, whose SELECT lists both give id, name and email in that
        /// order.
        /// </summary>
        private static User ReadUser(IDataRecord r)
        {
            return new User { Id = r.GetInt32(0), Name = r.GetString(1), Email = r.GetString(2) };
        }

        /// <summary>
        /// Reads every row inside Run's using scope, before the connection closes; an empty result
        /// gives an empty list, not null.
        /// </summary>
        private List<T> Query<T>(string sql, Func<IDataRecord, T> read, params object[] values)
        {
            return Run(sql, values, command =>
            {
                var rows = new List<T>();
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        rows.Add(read(reader));
                return rows;
            });
        }

        /// <summary>
        /// Run needs a result type, so the affected-row count from ExecuteNonQuery is passed back
        /// and then dropped.
        /// </summary>
        private void Execute(string sql, params object[] values)
        {
            Run(sql, values, command => command.ExecuteNonQuery());
        }

        /// <summary>
        /// Runs the command on a connection of its own, with values as the parameters @p0, @p1, ...
        /// </summary>
        private T Run<T>(string sql, object[] values, Func<NpgsqlCommand, T> run)
        {
            // Parameters are added before Open. The connection and command are disposed as soon as
            // run returns or throws, so whatever run hands back must already hold its data.
            using (var connection = new NpgsqlConnection(m_connectionString))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                // Value i is bound as "p" + i, so values[0] fills @p0 and values[3] fills @p3.
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("p" + i, values[i]);
                connection.Open();
                return run(command);
            }
        }
        #endregion
    }
}
