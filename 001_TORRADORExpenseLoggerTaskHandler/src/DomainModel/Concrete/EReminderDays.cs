namespace TORRADOR.ExpenseLogger.DomainModel.Concrete.ReminderSettings
{
    /// <summary>
    /// How many days ahead a user is reminded; each value is that number of days.
    /// </summary>
    public enum EReminderDays
    {
        NoReminders = 0, In4Days = 4, InAWeek = 7
    }
}
