namespace TORRADOR.ExpenseLogger.DomainModel.Concrete.RecurTypes
{
    /// <summary>
    /// How often a recurring expense falls due; stored as a byte in RecurringExpense.RecurType.
    /// </summary>
    public enum ERecurType : byte
    {
        Daily, Monthly, Annually, Once
    }
}
