/*
 * One row of the expenses table as SqlRepository reads and inserts it, with no id of its own.
 */
using System;

namespace TORRADOR.ExpenseLogger.DomainModel.Entities
{
    public class Expense
    {
        public int      UserID      { get; set; }
        public DateTime ExpenseDate { get; set; }
        public string   Description { get; set; }
        public short    CategoryID  { get; set; }
        public double   Amount      { get; set; }
    }
}
