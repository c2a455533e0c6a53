/*
 * Holds a category's description, the only column GetCategory loads.
 */
namespace TORRADOR.ExpenseLogger.DomainModel.Entities
{
    public class Category
    {
        public string Description { get; set; }
    }
}
