namespace TORRADOR.ExpenseLogger.TaskHandler
{
    /// <summary>
    /// How the executable was asked to run.
    /// </summary>
    public enum RunMode
    {
        Interactive, Service, Install, Uninstall, Help, Unknown
    }
}
