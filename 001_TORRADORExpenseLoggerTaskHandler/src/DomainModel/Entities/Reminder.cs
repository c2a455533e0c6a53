/*
 * One reminders row; Id is filled when the row is read but ignored when it is saved.
 */
using System;

namespace TORRADOR.ExpenseLogger.DomainModel.Entities
{
    public class Reminder
    {
        public int      Id          { get; set; }
        public int      UserId      { get; set; }
        public DateTime Date        { get; set; }
        public string   Description { get; set; }
        public bool     SendEmail   { get; set; }
    }
}
