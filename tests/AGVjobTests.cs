/*
 * Runs AGVjob's calls against a new temporary task store and checks what they do outside the
 * program: log lines under Log, a refusal from the dispatch host, messages seen by an MQTT
 * subscriber on the local broker, and the text of a PDF written under HOME/PDF. The log checks
 * read the last entries of shared files, so another writer appending at the same time would break
 * them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using Xunit;

namespace AlbeRo.Tests
{
    // The jobs, with the hosts of start-hosts.sh running.
    public class AGVjobTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own database file.
        /// </summary>
        private readonly TestDb _db = new TestDb();
        private readonly AGVjob _job;

        public AGVjobTests()
        {
            _job = new AGVjob(_db.Service, null);
        }

        [Fact]
        public async Task ExecuteWritesItsLogEntry()
        {
            // A null context is passed, and the test expects Execute to log success anyway.
            await _job.Execute(null);

            Assert.EndsWith("[系统运行] 成功", File.ReadAllLines("Log/系统运行.txt").Last());
        }

        [Fact]
        public void SendAgvTaskDispatchesThePendingTaskAndKeepsARefusedOne()
        {
            // Both tasks share the default creation time, so TaskNum breaks the tie and task 1 is
            // sent first. Task 2 has an empty toLoc, which the dispatch host refuses with code
            // 400.
            _db.AddTask(1, 2, 0, "A-01", "B-01");
            _db.AddTask(2, 2, 0, "A-02", "");

            _job.SendAgvTask();
            // Task 1 is outbound (type 2), so GetTasksout finds it only once it is marked in
            // execution, and its dispatch time must be set.
            Assert.NotNull(_db.Service.GetTasksout().Dispatchertime);

            _job.SendAgvTask();
            // The refused task stays pending, so it is still the oldest waiting one.
            Assert.Equal(2, _db.Service.GetTasks().TaskNum);
            Assert.EndsWith("失败信息task 2 has no fmLoc or toLoc", File.ReadAllText("Log/无人叉车任务下发失败.txt").TrimEnd());
        }

        [Fact]
        public async Task MqttExampleSetsStationOneOnAndStationTwoOff()
        {
            // There is one outbound task in execution and no inbound one, so station 1 is expected
            // on and station 2 off.
            _db.AddTask(1, 2, 1, "A", "B");
            List<string> seen = new List<string>();
            using (IMqttClient subscriber = new MqttClientFactory().CreateMqttClient())
            {
                subscriber.ApplicationMessageReceivedAsync += e =>
                {
                    lock (seen)
                    {
                        seen.Add(e.ApplicationMessage.Topic + " " + e.ApplicationMessage.ConvertPayloadToString());
                    }
                    return Task.CompletedTask;
                };
                await subscriber.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", 1883).Build());
                await subscriber.SubscribeAsync("/cmd/get/#");

                // Clients' open connections to the broker: remote port 1883 (075B), state 01.
                Func<int> open = () => Regex.Matches(File.ReadAllText("/proc/net/tcp") + File.ReadAllText("/proc/net/tcp6"), ":075B 01 ").Count;
                // Equal counts before and after show that MqttExample closed its own broker
                // connection. This check reads the Linux /proc files.
                int before = open();
                _job.MqttExample();
                Assert.Equal(before, open());
                // Messages arrive asynchronously, so the test waits up to 50 × 100 ms = 5 s for
                // the four it expects.
                for (int i = 0; i < 50 && seen.Count < 4; i++)
                {
                    Thread.Sleep(100);
                }
            }

            // The order is checked too: R then BU for station 1, then the same for station 2.
            Assert.Equal(new[]
            {
                "/cmd/get/1 {\"func\":\"setkeyval\",\"key\":\"R\",\"value\":2}",
                "/cmd/get/1 {\"func\":\"setkeyval\",\"key\":\"BU\",\"value\":1}",
                "/cmd/get/2 {\"func\":\"setkeyval\",\"key\":\"R\",\"value\":0}",
                "/cmd/get/2 {\"func\":\"setkeyval\",\"key\":\"BU\",\"value\":0}",
            }, seen);
        }

        [Fact]
        public void MainPrintsTheLabelOfThePendingTask()
        {
            // The first call is made before any task exists; only the second one has a task to
            // print.
            _job.Main();
            _db.AddTask(1, 1, 0, "A-07-03", "B");
            string folder = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            Directory.CreateDirectory(folder);
            // Files already in the folder are excluded, so only the new PDF is read.
            string[] before = Directory.GetFiles(folder);

            _job.Main();

            string text = "";
            // Polls for up to 60 × 500 ms = 30 s until the extracted text shows the material
            // Pallet that TestDb inserts. The text is extracted with the external pdftotext tool.
            for (int i = 0; i < 60 && !text.Contains("Pallet"); i++)
            {
                Thread.Sleep(500);
                foreach (string pdf in Directory.GetFiles(folder).Except(before))
                {
                    text = Process.Start(new ProcessStartInfo("pdftotext", $"\"{pdf}\" -") { RedirectStandardOutput = true }).StandardOutput.ReadToEnd();
                }
            }
            Assert.Contains("放货位：A-07-03", text);
            Assert.Contains("物料类型：Pallet", text);
        }
    }
}
