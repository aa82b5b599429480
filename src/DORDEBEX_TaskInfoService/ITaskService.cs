using DORDEBEX_Model.Models;

namespace DORDEBEX_ITaskInfoService
{
    public interface ITaskService
    {
        // The oldest task that waits to be sent, else null.
        Dt_Task GetTasks();

        // An outbound (station 1) / inbound (station 2) task in execution, else null.
        Dt_Task GetTasksout();

        Dt_Task GetTasksoin();

        // Saves the task's columns, found by its TaskNum.
        void UpdateData(Dt_Task task);
    }
}
