/*
 * Reports the state of the MOSCA-LCM-Service scheduled task. A PUT with Command "getstate" returns
 * running, disabled, ready or unknown, and any other command returns unknown.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Win32.TaskScheduler;

namespace MOSCA_LCM_Web.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class ServiceController : ControllerBase
    {
        [HttpPut]
        public JsonResult Put(Models.Service Serv)
        {
            // The command is compared case-sensitively, so "GetState" also ends in unknown.
            if (Serv.Command == "getstate")
            {
                string myProcessName = "MOSCA-LCM-Service";
                string resultString = "";

                // Every TaskState other than Running, Disabled and Ready, Queued included, maps to
                // unknown, as does a task that cannot be found.
                TaskState result = GetTaskState(myProcessName);

                if (result == TaskState.Running)
                {
                    resultString = "running";
                }
                else if (result == TaskState.Disabled)
                {
                    resultString = "disabled";
                }                
                else if (result == TaskState.Ready)
                {
                    resultString = "ready";
                }
                else if (result == TaskState.Unknown)
                {
                    resultString = "unknown";
                }
                else
                    resultString = "unknown";
                
                return new JsonResult(resultString);
            }
            else
                return new JsonResult("unknown");
        }

        /// <summary>
        /// Same lookup as in DevicesController: FindTask by name, returning Unknown when no task
        /// exists.
        /// </summary>
        private static TaskState GetTaskState(string taskName)
        {
            using (TaskService taskService = new TaskService())
            {
                Microsoft.Win32.TaskScheduler.Task task = taskService.FindTask(taskName, true);

                if (task != null)
                {
                    return task.State;
                }

                // Rückgabe von TaskState.Unknown, wenn der Task nicht gefunden wurde.
                return TaskState.Unknown;
            }
        }
    }
}
