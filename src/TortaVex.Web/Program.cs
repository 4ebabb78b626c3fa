/*
 * Builds and runs the web host. It registers controllers, a SQLite-backed context with
 * lazy-loading proxies, a per-request data provider and email sender, and the bound site settings.
 * It then copies the gateway keys into static GlobalSiteSettings and creates the database before
 * serving requests.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using TortaVex.DataProviders;
using TortaVex.Models;
using TortaVex.Web.Helpers;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllers();
builder.Services.AddDbContext<Renberel_TortavexContext>(options => options
    .UseLazyLoadingProxies()
    .UseSqlite(builder.Configuration.GetConnectionString("TortavexDatabase")));
builder.Services.AddScoped<IOrderPayslipsDataProvider, OrderPayslipsDataProvider>();
builder.Services.AddScoped<IEmailSender, EmailSender>();
builder.Services.Configure<SiteConfigurationSettings>(builder.Configuration.GetSection("SiteConfigurationSettings"));

var app = builder.Build();

// The keys are read once at startup, so a later configuration change only takes effect after a
// restart, and a missing key leaves null.
var gateway = app.Configuration.GetSection("GlobalSiteSettings");
GlobalSiteSettings.MerchantID = gateway["MerchantID"];
GlobalSiteSettings.Password = gateway["Password"];
GlobalSiteSettings.PaymentProcessorFullDomain = gateway["PaymentProcessorFullDomain"];
GlobalSiteSettings.SiteSecureBaseURL = gateway["SiteSecureBaseURL"];

// A new database gets its schema and the lookup rows.
using (var scope = app.Services.CreateScope())
{
    // EnsureCreated leaves an existing database untouched, so schema changes never reach it.
    scope.ServiceProvider.GetRequiredService<Renberel_TortavexContext>().Database.EnsureCreated();
}

app.MapControllers();
app.Run();

public partial class Program
{
}
