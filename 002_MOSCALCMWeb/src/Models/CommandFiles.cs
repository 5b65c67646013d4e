/*
 * Model naming one command file; its only property is get-only.
 */
namespace MOSCA_LCM_Web.Models
{
    public class CommandFiles
    {
        public string CommandFileName { get; }
    }
}
