using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System.IO;
using Microsoft.AspNetCore.Mvc.Authorization;
using Newtonsoft.Json.Serialization;

namespace MOSCA_LCM_Web
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        internal static IConfiguration Configuration { get; private set; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            // Get Homefolder
            string mosca_folder = Configuration.GetSection("Paths:MOSCAFolder").Value;

            // Für den Fall, der service.exe liegt im RootPath:
            if (mosca_folder == "")
                System.IO.Directory.SetCurrentDirectory(System.AppContext.BaseDirectory);

            services.AddCors(c =>
            {
                c.AddPolicy("AllowOrigin", options => options.AllowAnyOrigin().AllowAnyMethod().AllowAnyHeader());
            });

            services.AddControllersWithViews().AddNewtonsoftJson(options =>
                   options.SerializerSettings.ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore
                ).AddNewtonsoftJson(options => options.SerializerSettings.ContractResolver =
                    new DefaultContractResolver()
                );

            services.AddControllers();
            services.AddDirectoryBrowser();

            // Cookie Authentifizierung (für CommandFileDownload-Link schließt er mich nicht aus)
            // Für alle anderen controller / bzw. die einzelnen Actions kann man noch [Authorize] an der Methode schreiben
            services.AddAuthentication("Cookies")
                    .AddCookie(options =>
                    {
                        // The cookie scheme is registered, but only actions marked [Authorize]
                        // require it.
                        options.LoginPath = "/Account/Login";
                    });
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            app.UseCors(options => options.AllowAnyOrigin().AllowAnyMethod().AllowAnyHeader());

            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            app.UseRouting();

            // The Security:ForceHTTPS setting must be present and numeric, or int.Parse throws at
            // startup.
            if (int.Parse(Configuration.GetSection("Security:ForceHTTPS").Value) == 1)
                app.UseHttpsRedirection();

            // Authentication must stay after UseRouting and before UseAuthorization and
            // UseEndpoints. Otherwise authorization sees no user.
            app.UseAuthentication();
            app.UseAuthorization();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
            });

            // Sets Index-File, wird ausgeführt, sobald die cshtml aufgerufen wird          
            app.UseDefaultFiles(new DefaultFilesOptions
            {
                FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(
                    Path.Combine(env.ContentRootPath, "ui")),
                RequestPath = ""
            });

            app.UseStaticFiles(new StaticFileOptions
            {
                FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(
                        Path.Combine(env.ContentRootPath, "ui")),
                RequestPath = ""
            });
        }
    }
}
