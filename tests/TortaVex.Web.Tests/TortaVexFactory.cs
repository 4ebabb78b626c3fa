/*
 * Hosts the application in memory for the tests and points it at a temporary folder.
 * ConfigureWebHost fills that folder and fixes the settings before the host starts, Query reads
 * the resulting database through the application's own context, and Dispose deletes the folder
 * after the host is shut down.
 */
using System;
using System.IO;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using TortaVex.Models;
using Xunit;

// The gateway stand-in's next answer is shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TortaVex.Web.Tests
{
    // The real Program, with its database, content root and web root in a folder of its own.
    public class TortaVexFactory : WebApplicationFactory<Program>
    {
        /// <summary>
        /// The GUID in N format (32 hex digits, no hyphens) gives every factory instance its own
        /// folder, so factories never share a database or files.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "tortavex-tests-" + Guid.NewGuid().ToString("N"));

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            Directory.CreateDirectory(Path.Combine(Folder, "wwwroot"));
            // appsettings.json is copied in because settings are read from the content root, which
            // moves here; an existing copy is overwritten.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "appsettings.json"), Path.Combine(Folder, "appsettings.json"), true);
            // Foreign Keys=False turns off SQLite's foreign-key enforcement for this connection.
            builder.UseSetting("ConnectionStrings:TortavexDatabase", "Data Source=" + Path.Combine(Folder, "tortavex.db") + ";Foreign Keys=False");
            builder.UseContentRoot(Folder);
            builder.UseWebRoot(Path.Combine(Folder, "wwwroot"));
            builder.ConfigureServices(services => services.AddTransient<IStartupFilter, RemoteAddressFilter>());
        }

        /// <summary>
        /// Each call opens a new scope, so the query runs on a fresh context that sees what
        /// requests have saved and is disposed afterwards.
        /// </summary>
        public T Query<T>(Func<Renberel_TortavexContext, T> query)
        {
            using (var scope = Services.CreateScope())
            {
                return query(scope.ServiceProvider.GetRequiredService<Renberel_TortavexContext>());
            }
        }

        // The test host leaves the remote address empty; the card controllers pass it to the gateway.
        private class RemoteAddressFilter : IStartupFilter
        {
            public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next)
            {
                return app =>
                {
                    // This middleware is added before next(app), so it runs ahead of all of the
                    // application's own middleware.
                    app.Use((context, nextMiddleware) =>
                    {
                        context.Connection.RemoteIpAddress = IPAddress.Loopback;
                        return nextMiddleware();
                    });
                    next(app);
                };
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The host is disposed first, so the folder is deleted only after it has stopped.
            base.Dispose(disposing);
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
        }
    }
}
