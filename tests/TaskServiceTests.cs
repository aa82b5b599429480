/*
 * Checks TaskService's queries on a new store for each test: which pending task is oldest, which
 * in-execution task each station sees by type, and that UpdateData changes only the row with the
 * task's number.
 */
using System;
using DORDEBEX_Common.AGVEunm;
using DORDEBEX_Core.Helper;
using Xunit;

namespace AlbeRo.Tests
{
    public class TaskServiceTests
    {
        private readonly TestDb _db = new TestDb();

        [Fact]
        public void GetTasksGivesTheOldestPendingTaskElseNull()
        {
            Assert.Null(_db.Service.GetTasks());
            // Task 1 is the oldest but is in execution. Of the pending tasks, task 3 at 08:00
            // comes before task 2 at 09:00, so 3 is expected.
            _db.AddTask(1, 2, 1, "A", "B", "2026-01-01 07:00");
            _db.AddTask(2, 2, 0, "A", "B", "2026-01-01 09:00");
            _db.AddTask(3, 1, 0, "C", "D", "2026-01-01 08:00");

            Assert.Equal(3, _db.Service.GetTasks().TaskNum);
        }

        [Fact]
        public void StationsFollowTasksInExecutionByType()
        {
            _db.AddTask(1, 1, 0, "A", "B");
            _db.AddTask(2, 2, 1, "C", "D");

            // Task 2 is outbound and in execution, while task 1 is inbound but pending, so the
            // inbound query finds nothing.
            Assert.Equal(2, _db.Service.GetTasksout().TaskNum);
            Assert.Null(_db.Service.GetTasksoin());
        }

        [Fact]
        public void UpdateDataSavesTheTaskByItsNumber()
        {
            _db.AddTask(1, 1, 0, "A", "B");
            _db.AddTask(2, 1, 0, "C", "D");
            var task = _db.Service.GetTasks();
            DateTime dispatched = new DateTime(2026, 2, 3, 4, 5, 6);
            // Marking task 1, which is inbound (type 1), as in execution makes GetTasksoin find
            // it.
            task.TaskStatus = UtilConvert.ObjToInt(AGVTaskStatusEnum.InExecution);
            task.Dispatchertime = dispatched;
            task.TargetAddress = "E";

            _db.Service.UpdateData(task);

            var saved = _db.Service.GetTasksoin();
            Assert.Equal((1, "E", dispatched), (saved.TaskNum, saved.TargetAddress, saved.Dispatchertime));
            // Task 2 was not touched, so it is now the only pending task.
            Assert.Equal(2, _db.Service.GetTasks().TaskNum);
        }
    }
}
