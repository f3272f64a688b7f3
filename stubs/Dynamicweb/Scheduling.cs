// Stand-in for Dynamicweb's scheduled tasks and Data Integration job queue (Dynamicweb.Scheduling, Dynamicweb.DataIntegration.Integration), in memory: not the real platform.
using Dynamicweb.Extensibility.AddIns;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Dynamicweb.Scheduling
{
    public enum TaskLastRunState
    {
        None,
        Success,
        Failed,
        Aborted
    }

    public class Task
    {
        private static readonly Dictionary<string, Task> tasks = new Dictionary<string, Task>();

        public string Name { get; set; }
        public string AddInSettings { get; set; }
        public DateTime PreviousRuntime { get; set; } = Core.Consts.MinDate;
        public TaskLastRunState LastRunState { get; set; }

        public static Task GetTaskByName(string name)
        {
            return tasks.GetValueOrDefault(name);
        }

        public void Save()
        {
            tasks[Name] = this;
        }
    }

    public abstract class BaseScheduledTaskAddIn : ConfigurableAddIn
    {
        public string ScheduledTaskName { get; set; }

        public abstract bool Run();
    }
}

namespace Dynamicweb.DataIntegration.Integration
{
    public static class Job
    {
        public static string GetJobNewLogFile(string jobName)
        {
            return jobName + DateTime.Now.ToString("yyyyMMdd-HHmmssfff") + ".log";
        }
    }

    public class JobTask
    {
        public string JobName { get; }
        public string LogFilePath { get; }

        public JobTask(long id, string jobName, string logFileName, string logFilePath, bool isRunning, NameValueCollection parameters)
        {
            JobName = jobName;
            LogFilePath = logFilePath;
        }
    }

    public class JobQueue
    {
        public static JobQueue Instance { get; } = new JobQueue();

        public List<JobTask> Tasks { get; } = new List<JobTask>();

        /// <summary>
        /// Only records the task here, while Dynamicweb's queue goes on to run queued jobs.
        /// </summary>
        public void AddToQueue(JobTask jobTask)
        {
            Tasks.Add(jobTask);
        }
    }
}
