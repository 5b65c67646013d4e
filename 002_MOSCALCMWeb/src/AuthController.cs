/*
 * Issues signed JWTs for two fixed accounts. Login builds a lookup from the admin and user
 * credentials returned by Globals and checks the posted username and password against it. On a
 * match it calls GenerateJwtToken with that account's role. The token carries the username, a
 * fresh unique ID and a role claim. It is signed with HMAC-SHA256 using the key from
 * Globals.JWTKey and expires after the number of minutes in Security:TokenExpiration.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using System;
using static Microsoft.AspNetCore.Http.StatusCodes;
using System.Data.SQLite;
using Microsoft.Extensions.Hosting;
using Microsoft.Win32.TaskScheduler;
using System.Data.Common;
using System.Data;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Task = System.Threading.Tasks.Task;
using System.Collections.Generic;
using MOSCA_LCM_Web;
using MOSCA_LCM_Web.Models;

[ApiController]
[Route("api/auth")]
public class AuthController : ControllerBase
{
    private readonly IConfiguration _configuration;
    /// <summary>
    /// The four credential fields are read from Globals each time a controller instance is created,
    /// which ASP.NET Core does per request by default.
    /// </summary>
    public string myAdminUser = Globals.AdminUser();
    public string myAdminPassword = Globals.AdminPassword();
    public string myUserUser = Globals.UserUser();
    public string myUserPassword = Globals.UserPassword();

    // Konstruktor, der die Konfiguration injiziert
    public AuthController(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    [HttpPost("login")]
    public IActionResult Login([FromBody] LoginModel model)
    {
        // Benutzer aus den Konfigurationsdateien abrufen
        var users = new Dictionary<string, (string Password, string Role)>
        {
            { myAdminUser, (myAdminPassword, "admin") },
            { myUserUser, (myUserPassword, "user") }
        };

        // The username lookup is an exact, case-sensitive dictionary match, and the password must
        // also match exactly. Any miss returns 401 without saying which part failed.
        if (users.TryGetValue(model.Username, out var userDetails) && model.Password == userDetails.Password)
        {
            // Benutzer ist authentifiziert, erstelle JWT-Token
            var token = GenerateJwtToken(model.Username, userDetails.Role);
            return Ok(new { token });
        }

        return Unauthorized();
    }

    private string GenerateJwtToken(string username, string role)
    {
        var jwtKey = Globals.JWTKey();

        // Verwende den System.Text.Encoding.UTF8.GetBytes
        var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwtKey));
        var securitySection = _configuration.GetSection("Security");

        // Erstelle die Claims für das JWT
        var claims = new List<Claim>
        {
            new Claim(JwtRegisteredClaimNames.Sub, username),
            new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString()),
            new Claim(ClaimTypes.Role, role)
        };

        // Erstelle das JWT
        var configtokenExp = securitySection["TokenExpiration"];
        string tokenExp = "60";
        // A TokenExpiration of "30" gives a 30-minute token. If the setting is absent, zero or
        // negative, the default of "60" minutes stays.
        if( configtokenExp!=null && int.Parse(configtokenExp) > 0)
        {
            tokenExp = configtokenExp;
        }

        // Issuer and audience are both fixed to "mosca.local", so a validator that checks either
        // one has to accept that value.
        var token = new JwtSecurityToken(
                                          issuer: "mosca.local",        // Verwende "issuer" anstelle von "iss"
                                          audience: "mosca.local",      // Verwende "audience" anstelle von "aud"
                                          claims: claims,
                                          expires: DateTime.UtcNow.AddMinutes(Convert.ToDouble(tokenExp)), // Token läuft nach Konfiguration ab
                                          signingCredentials: new SigningCredentials(key, SecurityAlgorithms.HmacSha256)
                                     );

        return new JwtSecurityTokenHandler().WriteToken(token);
    }


}
public class LoginModel
{
    public string Username { get; set; }
    public string Password { get; set; }
}
