/*
 * Windsor resolves this holder of the configured task list, and Program.Init copies its Tasks into
 * m_tasks for WorkerFunction.
 */
namespace TORRADOR.ExpenseLogger.TaskHandler.Tasks
{
    public class TaskArray
    {
        #region Vars
        private ITask [] m_tasks;
        #endregion

        #region Properties
        public ITask[] Tasks { get { return m_tasks; } private set { m_tasks = value; } }
        #endregion

        public TaskArray(ITask[] tasks)
        {
            this.Tasks = tasks;
        }
    }

  
}
