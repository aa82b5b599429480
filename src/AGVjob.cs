/*
 * Holds a Quartz job plus helpers for an automated forklift workflow: publishing key/value
 * commands over MQTT, printing a task label, and posting a pending task to an HTTP dispatch
 * service with an MD5 signature. Execute itself only writes a run log, and the other public
 * methods are separate entry points. SendAgvTask reads one task from ITaskService and maps it into
 * a TaskPend inside Pend and AGVTaskPend. It signs the request with GetMD5Hex and, on a 200 code,
 * writes the dispatch time and in-execution status back through UpdateData. MqttExample and Main
 * also query ITaskService, and they act only on whether a result came back.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using DORDEBEX_Common.AGVEunm;
using DORDEBEX_Core;
using DORDEBEX_Core.Enums;
using DORDEBEX_Core.Helper;
using DORDEBEX_Core.Log;
using DORDEBEX_ITaskInfoService;
using HslCommunication.MQTT;
using Quartz;
using AutoMapper;
using HslCommunication;
using System.Runtime.Intrinsics.Arm;
using System.Security.Cryptography.X509Certificates;
using DORDEBEX_Core.BaseRepository;

namespace AlbeRo
{
    /// <summary>
    /// Quartz will not start another run of this job while one is still executing, so overlapping
    /// triggers wait instead of running Execute in parallel.
    /// </summary>
    [DisallowConcurrentExecution]
    public class AGVjob : IJob
    {
        private readonly IUnitOfWorkManage _unitOfWorkManage;
        private readonly ITaskService _taskService;
        private readonly IMapper _mapper;

        private MqttClient mqttClient = null;

        /// <summary>
        /// Read from the AGVTaskPend configuration key when the job is constructed; SendAgvTask
        /// posts every request to this endpoint.
        /// </summary>
        public string url = AppSettings.Configuration["AGVTaskPend"];
        /// <summary>
        /// Receives the error result when SendAgvTask fails, and each failure replaces the previous
        /// value.
        /// </summary>
        private WebResponseContent content = new WebResponseContent();

        public AGVjob(ITaskService taskService, IMapper mapper)
        {
            _taskService = taskService;
            _mapper = mapper;
        }

        /// <summary>
        /// Connects once, then runs two queries in turn. Each query drives its own topic with a
        /// pair of setkeyval commands: R=2 and BU=1 when it returns a value, R=0 and BU=0 when it
        /// returns null. GetTasksout drives /cmd/get/1 and GetTasksoin drives /cmd/get/2.
        /// </summary>
        public void MqttExample()
        {
            //实例化MqttClient

            string host = AppSettings.Configuration["MqttHost"];
            // A local client is used for the whole method. The port is fixed at 1883, and
            // CleanSession means the broker keeps no subscriptions from earlier connections.
            MqttClient mqttClient = new MqttClient(new MqttConnectionOptions()
            {
                IpAddress = host,
                Port = 1883,//输入端口号
                KeepAlivePeriod = TimeSpan.FromSeconds(100),
                CleanSession = true,  //清除会话
            });  //连接服务器
            // A failed connect is logged and nothing is published.
            OperateResult connect = mqttClient.ConnectServer();
            if (connect.IsSuccess)
            {
            }
            else
            {
                WriteLog.GetLog("MQTT连接失败").Write(host, "MQTT连接失败");
                return;
            }
            System.Threading.Thread.Sleep(2000);
            var Conveyors = _taskService.GetTasksout();
            if (Conveyors != null)
            {
                // Only the non-null branch subscribes before publishing, and the null branch
                // publishes without a subscription.
                var result_topic = mqttClient.SubscribeMessage(new string[] { "/cmd/get/1" });
                load load = new load();
                load.func = "setkeyval";
                load.key = "R";
                load.value = 2;
                // With these values Newtonsoft keeps the property names as declared, giving
                // {"func":"setkeyval","key":"R","value":2}.
                string json = JsonConvert.SerializeObject(load);
                // AtMostOnce with Retain false means the broker delivers the message at most once
                // to current subscribers and does not store it for later ones.
                var publish = mqttClient.PublishMessage(new MqttApplicationMessage() { Topic = "/cmd/get/1", QualityOfServiceLevel = MqttQualityOfServiceLevel.AtMostOnce, Payload = Encoding.UTF8.GetBytes(json), Retain = false });
                load1 load1=new load1();
                load1.func = "setkeyval";
                load1.key = "BU";
                load1.value = 1;
                string json1 = JsonConvert.SerializeObject(load1);
                var publish1 = mqttClient.PublishMessage(new MqttApplicationMessage() { Topic = "/cmd/get/1", QualityOfServiceLevel = MqttQualityOfServiceLevel.AtMostOnce, Payload = Encoding.UTF8.GetBytes(json1), Retain = false });
            }
            else
            {
                load load = new load();
                load.func = "setkeyval";
                load.key = "R";
                load.value = 0;
                string json = JsonConvert.SerializeObject(load);
                var publish = mqttClient.PublishMessage(new MqttApplicationMessage() { Topic = "/cmd/get/1", QualityOfServiceLevel = MqttQualityOfServiceLevel.AtMostOnce, Payload = Encoding.UTF8.GetBytes(json), Retain = false });
                load1 load1 = new load1();
                load1.func = "setkeyval";
                load1.key = "BU";
                load1.value = 0;
                string json1 = JsonConvert.SerializeObject(load1);
                var publish1 = mqttClient.PublishMessage(new MqttApplicationMessage() { Topic = "/cmd/get/1", QualityOfServiceLevel = MqttQualityOfServiceLevel.AtMostOnce, Payload = Encoding.UTF8.GetBytes(json1), Retain = false });
            }
            System.Threading.Thread.Sleep(2000);
            // The second query follows the same pattern as the first but targets /cmd/get/2, so
            // the two topics are set independently.
            var Conveyor = _taskService.GetTasksoin();
            if (Conveyor != null)
            {
               
                var result_topic = mqttClient.SubscribeMessage(new string[] { "/cmd/get/2" });
                load load = new load();
                load.func = "setkeyval";
                load.key = "R";
                load.value = 2;
                string json = JsonConvert.SerializeObject(load);
                var publish = mqttClient.PublishMessage(new MqttApplicationMessage() { Topic = "/cmd/get/2", QualityOfServiceLevel = MqttQualityOfServiceLevel.AtMostOnce, Payload = Encoding.UTF8.GetBytes(json), Retain = false });
                load1 load1 = new load1();
                load1.func = "setkeyval";
                load1.key = "BU";
                load1.value = 1;
                string json1 = JsonConvert.SerializeObject(load1);
                var publish1 = mqttClient.PublishMessage(new MqttApplicationMessage() { Topic = "/cmd/get/2", QualityOfServiceLevel = MqttQualityOfServiceLevel.AtMostOnce, Payload = Encoding.UTF8.GetBytes(json1), Retain = false });
            }
            else
            {
                load load = new load();
                load.func = "setkeyval";
                load.key = "R";
                load.value = 0;
                string json = JsonConvert.SerializeObject(load);
                var publish = mqttClient.PublishMessage(new MqttApplicationMessage() { Topic = "/cmd/get/2", QualityOfServiceLevel = MqttQualityOfServiceLevel.AtMostOnce, Payload = Encoding.UTF8.GetBytes(json), Retain = false });
                load1 load1 = new load1();
                load1.func = "setkeyval";
                load1.key = "BU";
                load1.value = 0;
                string json1 = JsonConvert.SerializeObject(load1);
                var publish1 = mqttClient.PublishMessage(new MqttApplicationMessage() { Topic = "/cmd/get/2", QualityOfServiceLevel = MqttQualityOfServiceLevel.AtMostOnce, Payload = Encoding.UTF8.GetBytes(json1), Retain = false });
            }
            // Reached only after a successful connect, because the failed-connect branch returns
            // before any client work.
            mqttClient.ConnectClose();
        }
        /// <summary>
        /// Prints a single page for the task returned by GetTasks and returns without printing when
        /// that is null. The lambda captures the task so that PrintPage can draw it, and
        /// HasMorePages is never set, so printing stops after one page.
        /// </summary>
        public void Main()
        {
            var GetMateriel = _taskService.GetTasks();
            if (GetMateriel == null)
            {
                return;
            }
            // 创建一个PrintDocument对象
            PrintDocument pd = new PrintDocument();

            // 设置PrintPage事件的处理程序
            pd.PrintPage += (sender, e) => PrintPage(sender, e, GetMateriel);

            // 开始打印
            pd.Print();
        }
        /// <summary>
        /// Draws the label of the task that Main fetched.
        /// </summary>
        private void PrintPage(object sender, PrintPageEventArgs e, DORDEBEX_Model.Models.Dt_Task GetMateriel)
        {
            // 打印的文本内容
           string text =
                 "放货位：" + GetMateriel.SourceAddress + Environment.NewLine +
                 "物料类型：" + GetMateriel.Materialtype + Environment.NewLine +               
                 "任务创建时间：" + GetMateriel.CreateDate;

            // 设置打印文本的字体
            using System.Drawing.Font printFont = new System.Drawing.Font("Arial", 12);
            // 在Graphics对象上绘制文本
            e.Graphics.DrawString(text, printFont, System.Drawing.Brushes.Black, new System.Drawing.PointF(10, 10));
        }
        public void SendAgvTask()
        {
            try
            {
                // Uses the same GetTasks query as Main, and a null result makes the whole method
                // do nothing.
                DORDEBEX_Model.Models.Dt_Task GetMateriel = _taskService.GetTasks();
                if (GetMateriel != null)
                {
                    AGVTaskPend aGVTask = new AGVTaskPend();
                    Pend pend = new Pend();
                    TaskPend taskPend = new TaskPend();
                    taskPend.taskNo = GetMateriel.TaskNum.ToString();
                    taskPend.taskType = "MV";
                    // Local time on a 24-hour clock with no offset or milliseconds.
                    taskPend.taskDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    taskPend.taskState = "00";
                    taskPend.priority = "1";
                    taskPend.wareCode = "W01";
                    taskPend.docNo = "";
                    taskPend.sku = "";
                    taskPend.uom = "";
                    taskPend.qty = 0;
                    taskPend.trace = "";
                    // A null SourceAddress or TargetAddress throws here, and the catch at the end
                    // turns it into an error in content and the failure log.
                    taskPend.fmLoc = GetMateriel.SourceAddress.ToString();
                    taskPend.toLoc = GetMateriel.TargetAddress.ToString();
                    taskPend.udf01 = "";
                    taskPend.udf02 = "";
                   
                    // Exactly one detail entry is added, so each call sends one task.
                    pend.detail.Add(taskPend);
                    aGVTask.data = pend;

                    //获取当前时间戳，以毫秒为单位
                    DateTimeOffset currentTime = new DateTimeOffset(DateTime.Now);
                    // Milliseconds since the Unix epoch. The same value is sent as timestamp and
                    // reused as uniquestr, so the signature changes on every call that falls in a
                    // different millisecond.
                    long timestamp = currentTime.ToUnixTimeMilliseconds();

                    // The signature is computed in two steps. First appsign =
                    // md5(appsalt...&appkey...). Then sign = md5(appsign +
                    // "&appsecret=...&timestamp=T&uniquestr=T"). The dispatch service can only
                    // verify it if the field order and the text match exactly.
                    string appkey = $"appsalt=<APP_SALT>&appkey=<APP_KEY>";
                    // 计算MD5哈希值
                    string appsign = GetMD5Hex(appkey);
                    string appsecret = $"{appsign}&appsecret=<APP_SECRET>&timestamp={timestamp.ToString()}&uniquestr={timestamp.ToString()}";
                    // 计算MD5哈希值
                    string sign = GetMD5Hex(appsecret);

                    // Passed to HttpHelper.Post together with the body. The sign here must come
                    // from the same timestamp value that is sent, or the two will not match.
                    Dictionary<string, string> dic = new Dictionary<string, string>
                    {
                        { "appkey", "<APP_KEY>" },
                        { "timestamp", timestamp.ToString() },
                        { "sign", sign },
                    };

                    string json = JsonConvert.SerializeObject(aGVTask);
                    string result = HttpHelper.Post(url, json, "application/json", dic);
                    // If the response is empty or not JSON, webResponse can be null and reading
                    // Code throws; the catch turns that into an error in content and the failure log.
                    WebResponseContent webResponse = JsonConvert.DeserializeObject<WebResponseContent>(result);


                    // Only Code 200 counts as success. Any other code leaves the task row
                    // unchanged and just records the message.
                    if (webResponse.Code == 200)
                    {                     
                        GetMateriel.Dispatchertime = DateTime.Now;
                        // The enum is converted to an int because TaskStatus is stored as a
                        // number.
                        GetMateriel.TaskStatus = UtilConvert.ObjToInt(AGVTaskStatusEnum.InExecution);
                        _taskService.UpdateData(GetMateriel);
                        System.Threading.Thread.Sleep(1000);
                        WriteLog.GetLog("无人叉车任务下发").Write("任务号：" + GetMateriel.TaskNum.ToString(), "无人叉车任务下发");
                    }
                    else
                    {
                        // No exception is raised here, so a rejected task only shows up in content
                        // and in the failure log.
                        content =  WebResponseContent.Instance.Error($"{webResponse.Message}");
                        WriteLog.GetLog("无人叉车任务下发失败").Write($"任务号：{GetMateriel.TaskNum.ToString()}\n失败信息{webResponse.Message}", "无人叉车任务下发失败");
                    }
                }
            }
            catch (Exception e)
            {
                // Catches everything from building, signing, posting or parsing, so one failed
                // task never escapes Execute's scheduler thread through this method.
                content = WebResponseContent.Instance.Error($"{e.Message}");
                WriteLog.GetLog("无人叉车任务下发失败").Write($"失败信息{e.Message}", "无人叉车任务下发失败");
            }
        }
        /// <summary>
        /// Hashes the UTF-8 bytes of the input with MD5 and returns the 16-byte digest as 32
        /// lowercase hex characters. For example, "abc" gives 900150983cd24fb0d6963f7d28e17f72.
        /// </summary>
        public string GetMD5Hex(string appkeystr)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(appkeystr);
                byte[] hash = md5.ComputeHash(inputBytes);
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    // "x2" pads each byte to two digits, so 0x0A becomes "0a" rather than "a" and
                    // the result always keeps its 32-character length.
                    sb.Append(hash[i].ToString("x2"));
                }
                string hexadecimalHash = sb.ToString();
                return hexadecimalHash;
            }
        }
        /// <summary>
        /// MQTT payload shape whose lowercase property names become the JSON keys the receiver
        /// reads.
        /// </summary>
        public class load
        {
            public string func { get; set; }
            public string key { get; set; }
            public int value { get; set; }
        }
        /// <summary>
        /// Same shape as load and serialized the same way, and used for the BU command.
        /// </summary>
        public class load1
        {
            public string func { get; set; }
            public string key { get; set; }
            public int value { get; set; }
        }
        /// <summary>
        /// Captured once when the type is initialized, so later changes to the working directory do
        /// not affect it.
        /// </summary>
        public static string ReportPath = Directory.GetCurrentDirectory();




        /// <summary>
        /// Writes a success entry to the run log and returns an already completed task. It calls
        /// none of the other methods in this class.
        /// </summary>
        public Task Execute(IJobExecutionContext context)
        {

            WriteLog.Info("系统运行").Write("成功", "系统运行");
            return Task.CompletedTask;
        }

    }

}
