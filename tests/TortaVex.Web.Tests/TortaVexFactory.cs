using System;
using System.IO;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

// The gateway stand-in's next answer is shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TortaVex.Web.Tests
{
    // The real Program, with its database, content root and web root in a folder of its own.
    public class TortaVexFactory : WebApplicationFactory<Program>
    {
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "tortavex-tests-" + Guid.NewGuid().ToString("N"));

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            Directory.CreateDirectory(Path.Combine(Folder, "wwwroot"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "appsettings.json"), Path.Combine(Folder, "appsettings.json"), true);
            builder.UseSetting("ConnectionStrings:TortavexDatabase", "Data Source=" + Path.Combine(Folder, "tortavex.db") + ";Foreign Keys=False");
            builder.UseContentRoot(Folder);
            builder.UseWebRoot(Path.Combine(Folder, "wwwroot"));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
        }
    }
}
