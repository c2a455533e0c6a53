using System.Diagnostics;
using System.IO;
using Npgsql;
using TORRADOR.ExpenseLogger.TaskHandler.Tasks;
using Xunit;

// The tests share the database, SMTP port 2525 and the reminders timestamp file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TORRADOR.ExpenseLogger.TaskHandler.Tests
{
    /// <summary>
    /// The database that db.sh creates, which Etc/TaskHandler.xml names too, and the built program.
    /// </summary>
    internal static class TestDb
    {
        public const string ConnectionString = "Host=localhost;Database=expenselogger;Username=postgres";

        public static readonly string Exe = typeof(TaskArray).Assembly.Location;

        /// <summary>
        /// The timestamp file of RemindersSender, named as it names it.
        /// </summary>
        public static readonly string ReminderTimestamp = Exe + @"\..\..\Cache\reminders-sender.txt";

        /// <summary>
        /// Empties what the tasks fill, sets 'test' back to NoReminders and removes the timestamp.
        /// </summary>
        public static void Reset()
        {
            Execute("TRUNCATE expenses, reminders, recurring_expenses; UPDATE users SET reminder_days = 0");
            File.Delete(ReminderTimestamp);
        }

        public static long Count(string table)
        {
            return (long)Execute("SELECT count(*) FROM " + table);
        }

        public static object Execute(string sql, params object[] values)
        {
            using (var connection = new NpgsqlConnection(ConnectionString))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("p" + i, values[i]);
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Starts fileName with arguments in the program's folder, as the README does.
        /// </summary>
        public static Process Start(string fileName, string arguments)
        {
            return Process.Start(new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute        = false,
                RedirectStandardOutput = true,
                WorkingDirectory       = Path.GetDirectoryName(Exe)
            });
        }
    }
}
