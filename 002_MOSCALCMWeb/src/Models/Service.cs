/*
 * Carries the command string that ServiceController.Put checks for "getstate".
 */
namespace MOSCA_LCM_Web.Models
{
    public class Service
    {
        public string Command { get; set; }
    }
}
