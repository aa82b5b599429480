namespace DORDEBEX_Core.Enums
{
    /// <summary>
    /// The type of a task (Dt_Task.TaskType).
    /// </summary>
    public enum TaskTypeEnum
    {
        Inbound = 1,
        Outbound = 2,
    }
}
