/*
 * Per-user settings; it carries only reminder_days, which GetUserOptions reads.
 */
using TORRADOR.ExpenseLogger.DomainModel.Concrete.ReminderSettings;

namespace TORRADOR.ExpenseLogger.DomainModel.Entities
{
    public class UserOption
    {
        public EReminderDays ReminderDays { get; set; }
    }
}
