using System;

namespace DORDEBEX_Model.Models
{
    /// <summary>
    /// A task of the AGV; its table is DORDEBEX_TaskInfoService/Dt_Task.sql.
    /// </summary>
    public class Dt_Task
    {
        public int TaskNum { get; set; }
        public int TaskType { get; set; }
        public int TaskStatus { get; set; }
        public string SourceAddress { get; set; }
        public string TargetAddress { get; set; }
        public string Materialtype { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime? Dispatchertime { get; set; }
    }
}
