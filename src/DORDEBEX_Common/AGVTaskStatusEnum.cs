namespace DORDEBEX_Common.AGVEunm
{
    /// <summary>
    /// The status of a task (Dt_Task.TaskStatus).
    /// </summary>
    public enum AGVTaskStatusEnum
    {
        Pending = 0,
        InExecution = 1,
    }
}
