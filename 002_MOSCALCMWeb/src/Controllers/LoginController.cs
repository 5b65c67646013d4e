/*
 * Compares a submitted password with the admin and user passwords, which Globals decrypts when the
 * controller is created, and answers with a role string.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace MOSCA_LCM_Web.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class LoginController : ControllerBase
    {
        public string myAdminPassword = Globals.AdminPassword();
        public string myUserPassword = Globals.UserPassword();

        [HttpPut]      // Login
        public JsonResult Put(Models.Login log)
        {            
            // Admin is checked first, so if both passwords are equal the caller gets "admin"; no
            // match returns the string "false", not a boolean.
            if (myAdminPassword == log.Password)
            {
                return new JsonResult("admin");
            }
            else if (myUserPassword == log.Password)
            {
                return new JsonResult("user");
            }
            else
            {
                return new JsonResult("false");
            }
        }
    }
}
