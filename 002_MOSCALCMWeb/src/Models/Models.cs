/*
 * Defines the JSON body that EMCController.Post binds: a list of task entries, a list of
 * credential sets and a list of devices, each exposed as plain settable string properties.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MOSCA_LCM_Web.Models
{
    public class TaskItem
    {
        public string TaskType { get; set; }
        public string TaskID { get; set; }
        public string CommandFile { get; set; }
    }

    public class AuthenticationItem
    {
        public string UserAuthUsername { get; set; }
        public string UserAuthPass { get; set; }
        public string SystemManagerID { get; set; }
        public string SystemManagerPass { get; set; }
        public string PasswordAuthPass { get; set; }
        public string DomainAuthDomainame { get; set; }
        public string DomainAuthUser { get; set; }
        public string DomainAuthPass { get; set; }
    }

    public class Device
    {
        public string HostName { get; set; }
        public string CommonName { get; set; }
        public string SerialNumber { get; set; }
    }

    /// <summary>
    /// Post reads only the first Task and Authentication entries but every Device. A list missing
    /// from the JSON stays null.
    /// </summary>
    public class IncomingRequest
    {
        public List<TaskItem> Task { get; set; }
        public List<AuthenticationItem> Authentication { get; set; }
        public List<Device> Devices { get; set; }
    }
}
