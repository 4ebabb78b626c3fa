using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using netDumbster.smtp;
using TortaVex.Models;

namespace TortaVex.Web.Tests
{
    // The real Program with an SMTP server of the test's own on a free port of this machine.
    public class MailFactory : TortaVexFactory
    {
        /// <summary>
        /// Each factory gets its own server on a random port, so separate factories do not share
        /// received mail.
        /// </summary>
        public SimpleSmtpServer Smtp { get; } = Configuration.Configure().WithRandomPort().Build();

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            base.ConfigureWebHost(builder);
            // PostConfigure runs after the app's own configuration, so this port replaces the
            // configured one.
            builder.ConfigureServices(services => services.PostConfigure<SiteConfigurationSettings>(settings => settings.iSmtpPort = Smtp.Configuration.Port));
        }

        protected override void Dispose(bool disposing)
        {
            Smtp.Stop();
            base.Dispose(disposing);
        }
    }
}
