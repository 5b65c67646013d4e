// Stands in for the Windows Task Scheduler wrapper Microsoft.Win32.TaskScheduler: a task is a file in the folder "Tasks" beside the running program, named after the task and holding its state's name.
using System;
using System.IO;

namespace Microsoft.Win32.TaskScheduler
{
    public enum TaskState
    {
        Unknown,
        Disabled,
        Queued,
        Ready,
        Running
    }

    public class TaskService : IDisposable
    {
        internal static string Folder => Path.Combine(AppContext.BaseDirectory, "Tasks");

        public Task GetTask(string taskPath)
        {
            return File.Exists(Path.Combine(Folder, taskPath)) ? new Task(Path.Combine(Folder, taskPath)) : null;
        }

        public Task FindTask(string name, bool searchAllFolders = true)
        {
            return GetTask(name);
        }

        public void Dispose()
        {
        }
    }

    public class Task
    {
        private readonly string file;

        internal Task(string file)
        {
            this.file = file;
        }

        public TaskState State
        {
            get
            {
                TaskState state;
                return Enum.TryParse(File.ReadAllText(file).Trim(), true, out state) ? state : TaskState.Unknown;
            }
        }

        public void Run()
        {
            File.WriteAllText(file, TaskState.Running.ToString());
        }
    }
}
