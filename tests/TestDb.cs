/*
 * Gives each test its own SQLite file, named by a new GUID in the temp folder, so tests share no
 * rows. AddTask writes rows directly, always with the material Pallet and no dispatch time.
 */
using System;
using System.IO;
using DORDEBEX_Core.Helper;
using DORDEBEX_TaskInfoService;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;

namespace AlbeRo.Tests
{
    /// <summary>
    /// A task store on a new file in a temp folder, with the settings loaded as the start does.
    /// </summary>
    public class TestDb
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        public readonly TaskService Service;

        public TestDb()
        {
            // AppSettings is static, so each TestDb replaces the settings for all code in the
            // process, loading them the same way Main does.
            AppSettings.Configuration = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json").Build();
            Service = new TaskService(_file);
        }

        public void AddTask(int taskNum, int type, int status, string source, string target, string created = "2026-01-01 08:00")
        {
            // The INSERT names no columns, so its values must follow the table's column order, the
            // same order FirstTask reads by position.
            using (SqliteConnection connection = new SqliteConnection($"Data Source={_file}"))
            using (SqliteCommand command = new SqliteCommand("INSERT INTO Dt_Task VALUES ($num, $type, $status, $source, $target, 'Pallet', $created, NULL)", connection))
            {
                command.Parameters.AddWithValue("$num", taskNum);
                command.Parameters.AddWithValue("$type", type);
                command.Parameters.AddWithValue("$status", status);
                command.Parameters.AddWithValue("$source", source);
                command.Parameters.AddWithValue("$target", target);
                // The creation time is bound as text such as 2026-01-01 08:00. ORDER BY CreateDate
                // compares that text, so 08:00 sorts before 09:00 only while every row uses the
                // same format, and GetDateTime parses it back.
                command.Parameters.AddWithValue("$created", created);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }
}
