/*
 * One recurring_expenses row, which SqlRepository saves and loads property by property. The tests
 * show that rows which are disabled, or not due by their RecurType and ExpenseDate, are not turned
 * into expenses.
 */
using System;

namespace TORRADOR.ExpenseLogger.DomainModel.Entities
{
    public class RecurringExpense
    {
        public int      UserId      { get; set; }
        public short    CategoryId  { get; set; }
        public string   Description { get; set; }
        public bool     Enabled     { get; set; }
        public DateTime ExpenseDate { get; set; }
        /// <summary>
        /// An ERecurType value.
        /// </summary>
        public byte     RecurType   { get; set; }
        public double   Amount      { get; set; }
    }
}
