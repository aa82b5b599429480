/*
 * Keeps AGV tasks in a SQLite file and answers the job's queries: the oldest waiting task, the
 * oldest in-execution task of one type, and a save by task number. The constructor runs the schema
 * script from the output folder before any query, so a missing script makes construction throw.
 * Each call opens its own connection and closes it when done, so calls share no connection state.
 */
using System;
using System.IO;
using DORDEBEX_Common.AGVEunm;
using DORDEBEX_Core.Enums;
using DORDEBEX_ITaskInfoService;
using DORDEBEX_Model.Models;
using Microsoft.Data.Sqlite;

namespace DORDEBEX_TaskInfoService
{
    /// <summary>
    /// The tasks in a SQLite file; opening applies the schema Dt_Task.sql.
    /// </summary>
    public class TaskService : ITaskService
    {
        private readonly string _dbFile;

        public TaskService(string dbFile)
        {
            _dbFile = dbFile;
            // The script runs with no parameters, and it runs again for each TaskService built on
            // the same file.
            Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "DORDEBEX_TaskInfoService", "Dt_Task.sql")), null);
        }

        public Dt_Task GetTasks()
        {
            return FirstTask(AGVTaskStatusEnum.Pending, null);
        }

        public Dt_Task GetTasksout()
        {
            return FirstTask(AGVTaskStatusEnum.InExecution, TaskTypeEnum.Outbound);
        }

        public Dt_Task GetTasksoin()
        {
            return FirstTask(AGVTaskStatusEnum.InExecution, TaskTypeEnum.Inbound);
        }

        public void UpdateData(Dt_Task task)
        {
            // The WHERE on TaskNum means a number that is not in the table updates no row and
            // raises nothing. Every other column is overwritten from the object, so a task should
            // be read first and then changed.
            Execute("UPDATE Dt_Task SET TaskType = $type, TaskStatus = $status, SourceAddress = $source, TargetAddress = $target, Materialtype = $material, CreateDate = $created, Dispatchertime = $dispatched WHERE TaskNum = $num", task);
        }

        private void Execute(string sql, Dt_Task task)
        {
            using (SqliteConnection connection = new SqliteConnection($"Data Source={_dbFile}"))
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                // Only UpdateData passes a task; the schema script gets no parameters.
                if (task != null)
                {
                    command.Parameters.AddWithValue("$num", task.TaskNum);
                    command.Parameters.AddWithValue("$type", task.TaskType);
                    command.Parameters.AddWithValue("$status", task.TaskStatus);
                    // Null strings and a missing Dispatchertime are bound as DBNull so that the
                    // column gets SQL NULL.
                    command.Parameters.AddWithValue("$source", (object)task.SourceAddress ?? DBNull.Value);
                    command.Parameters.AddWithValue("$target", (object)task.TargetAddress ?? DBNull.Value);
                    command.Parameters.AddWithValue("$material", (object)task.Materialtype ?? DBNull.Value);
                    command.Parameters.AddWithValue("$created", task.CreateDate);
                    command.Parameters.AddWithValue("$dispatched", (object)task.Dispatchertime ?? DBNull.Value);
                }
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        private Dt_Task FirstTask(AGVTaskStatusEnum status, TaskTypeEnum? type)
        {
            using (SqliteConnection connection = new SqliteConnection($"Data Source={_dbFile}"))
            using (SqliteCommand command = new SqliteCommand("SELECT * FROM Dt_Task WHERE TaskStatus = $status AND ($type IS NULL OR TaskType = $type) ORDER BY CreateDate, TaskNum LIMIT 1", connection))
            {
                command.Parameters.AddWithValue("$status", (int)status);
                // With no type, DBNull makes $type IS NULL true, so TaskType is not filtered. Ties
                // on CreateDate go to the lower TaskNum. Example: pending tasks created at 09:00
                // and 08:00 give the 08:00 one.
                command.Parameters.AddWithValue("$type", type.HasValue ? (int)type.Value : DBNull.Value);
                connection.Open();
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    // No matching row gives null, which callers must check.
                    if (!reader.Read())
                    {
                        return null;
                    }
                    // Columns are read by position from SELECT *, so the table's columns must be
                    // in this order. A NULL text column becomes null through the as cast.
                    return new Dt_Task
                    {
                        TaskNum = reader.GetInt32(0),
                        TaskType = reader.GetInt32(1),
                        TaskStatus = reader.GetInt32(2),
                        SourceAddress = reader[3] as string,
                        TargetAddress = reader[4] as string,
                        Materialtype = reader[5] as string,
                        CreateDate = reader.GetDateTime(6),
                        Dispatchertime = reader.IsDBNull(7) ? null : reader.GetDateTime(7),
                    };
                }
            }
        }
    }
}
