/*
 * Starts the program: it loads appsettings.json from the output folder and builds the task store
 * from its DbFile setting, plus an AutoMapper mapper with no maps configured. It then either runs
 * AGVjob every ten seconds under Quartz until Ctrl+C, or makes the one AGVjob call named by the
 * first argument.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;
using DORDEBEX_Core.Helper;
using DORDEBEX_ITaskInfoService;
using DORDEBEX_TaskInfoService;
using Microsoft.Extensions.Configuration;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;

namespace AlbeRo
{
    /// <summary>
    /// With no argument a Quartz scheduler runs AGVjob until Ctrl+C; with the name of one of
    /// AGVjob's public calls (SendAgvTask, MqttExample, Main) it calls that once.
    /// </summary>
    public class Program : IJobFactory
    {
        /// <summary>
        /// These are set in Main before the scheduler starts, and NewJob reads them, so every job
        /// shares the same store and mapper.
        /// </summary>
        private static ITaskService _taskService;
        private static IMapper _mapper;

        public static async Task<int> Main(string[] args)
        {
            AppSettings.Configuration = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json").Build();
            _taskService = new TaskService(AppSettings.Configuration["DbFile"]);
            _mapper = new MapperConfiguration(cfg => { }).CreateMapper();
            if (args.Length == 0)
            {
                IScheduler scheduler = await new StdSchedulerFactory().GetScheduler();
                // Routing firings through NewJob lets AGVjob take constructor arguments, which
                // Quartz's default factory could not supply.
                scheduler.JobFactory = new Program();
                await scheduler.ScheduleJob(JobBuilder.Create<AGVjob>().Build(),
                    TriggerBuilder.Create().StartNow().WithSimpleSchedule(s => s.WithIntervalInSeconds(10).RepeatForever()).Build());
                await scheduler.Start();
                TaskCompletionSource stop = new TaskCompletionSource();
                Console.CancelKeyPress += (sender, e) =>
                {
                    // Cancelling the event keeps the process alive, so Shutdown(true) can wait for
                    // a running job to finish.
                    e.Cancel = true;
                    stop.TrySetResult();
                };
                await stop.Task;
                await scheduler.Shutdown(true);
                return 0;
            }
            AGVjob job = new AGVjob(_taskService, _mapper);
            switch (args[0])
            {
                case "SendAgvTask":
                    job.SendAgvTask();
                    return 0;
                case "MqttExample":
                    job.MqttExample();
                    return 0;
                case "Main":
                    job.Main();
                    return 0;
            }
            // An unknown first argument prints the usage and exits with 2; any further arguments
            // are ignored.
            Console.Error.WriteLine("usage: AlbeRo [SendAgvTask | MqttExample | Main]");
            return 2;
        }

        public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
        {
            return new AGVjob(_taskService, _mapper);
        }

        public void ReturnJob(IJob job)
        {
        }
    }
}
