/*
 * Lists the .mlc files in the LCMCommands subfolder of the configured folder. It returns their
 * names, without extension, as one comma-separated JSON string.
 */
using System;
using System.IO;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace MOSCA_LCM_Web.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class CommandFilesController : ControllerBase
    {
        public string MOSCALCMFolder = Globals.MOSCAPath();

        [HttpGet]
        public JsonResult Get()
        {
            var files = Directory.GetFiles(Path.Combine(MOSCALCMFolder, "LCMCommands"), "*.mlc");  // Alle Files
            string cf = "";
            foreach (string myfile in files)
            {
                string currentFile = Path.GetFileName(myfile);
                // Drops the last four characters, the ".mlc" extension, so "Base.mlc" becomes
                // "Base"; after the final comma is trimmed, an empty folder yields an empty
                // string.
                currentFile = currentFile.Substring(0, currentFile.Length - 4);
                cf = cf + currentFile + ",";
            }
            cf = cf.Trim(',');
            return new JsonResult(cf);            
        }
    }
}
