/*
 * Contract for a named, switchable job whose single run returns a process result.
 */
namespace TORRADOR.ExpenseLogger.TaskHandler.Tasks
{
    public interface ITask
    {
        #region Properties

        string Name { get; }

        bool Enabled { get; }

        #endregion

        #region Methods

        DomainModel.Abstract.ProcessResult ExecuteTask();

        #endregion
    }
}
