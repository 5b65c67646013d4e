/*
 * Request and response shape for the device endpoints. The settable text fields and Auto match the
 * LCMDevices columns written by insert and update, and the get-only certificate and contact fields
 * are not set by model binding. The three flags select a special branch in DevicesController.Put.
 */
using System;

namespace MOSCA_LCM_Web.Models
{
    public class Devices
    {
        public int DeviceID { get; set; }
        public string HostName { get; set; }
        public int Status { get; set; }        
        public string CommonName { get; set; }
        public string SerialNumber { get; set; }
        public string CommandFile { get; set; }
        public bool Auto { get; set; }
        public string CertDateTLS { get; }
        public string CertNameTLS { get; }
        public string CertDate802 { get; }
        public string CertName802 { get; }
        public string LastContact { get; }
        public string ActualCommand { get; set; }
        public string CommandStatus { get; set; }
        public Boolean SetYesterday { get; set; }
        public Boolean ResetCommand { get; set; }
        public Boolean StartService { get; set; }
    }
}
