/*
 * Shapes the request body posted to the AGV dispatch: an AGVTaskPend holds a Pend, whose detail
 * list holds one TaskPend per task. detail starts as an empty list, so tasks can be added at once,
 * while data stays null until it is assigned.
 */
using System.Collections.Generic;

namespace AlbeRo
{
    /// <summary>
    /// The body that SendAgvTask posts: {"data":{"detail":[{"taskNo":...}]}}.
    /// </summary>
    public class AGVTaskPend
    {
        public Pend data { get; set; }
    }

    public class Pend
    {
        public List<TaskPend> detail { get; set; } = new List<TaskPend>();
    }

    public class TaskPend
    {
        public string taskNo { get; set; }
        public string taskType { get; set; }
        public string taskDate { get; set; }
        public string taskState { get; set; }
        public string priority { get; set; }
        public string wareCode { get; set; }
        public string docNo { get; set; }
        public string sku { get; set; }
        public string uom { get; set; }
        /// <summary>
        /// qty is the only numeric field, so it is written as a JSON number while every other field
        /// is a string.
        /// </summary>
        public int qty { get; set; }
        public string trace { get; set; }
        public string fmLoc { get; set; }
        public string toLoc { get; set; }
        public string udf01 { get; set; }
        public string udf02 { get; set; }
    }
}
