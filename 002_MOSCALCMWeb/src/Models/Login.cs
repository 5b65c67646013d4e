/*
 * Carries the single password that LoginController.Put compares.
 */
namespace MOSCA_LCM_Web.Models
{
    public class Login
    {
        public string Password { get; set; }
    }
}
