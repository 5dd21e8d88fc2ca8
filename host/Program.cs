// Example host standing in for the portal: registers the module's services and Hangfire, shows the module at /.
using Hangfire;
using Microsoft.AspNetCore.Mvc;
using SERP.BaseFeedback.Business;
using SERP.EmailService.Business;
using SERP.FileManagementService.Business;
using SERP.Framework.Common;
using SERP.PortalModules.Base.Business;
using Weikio.PluginFramework.Abstractions;

// Builds a web host that serves the UserFeedBack view component at / through the default route,
// with HomeController as the only controller. Feedback, uploaded files and mail go under
// "feedback", "files" and "mail" subfolders of one data folder. Hangfire keeps its jobs in memory
// and runs them on a server inside this process, so queued jobs vanish when the process stops.
var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, WebRootPath = "../src/wwwroot" });
var services = builder.Services;
// The "DataPath" setting wins; without it, data goes to App_Data under the content root. The tests
// set DataPath to a temporary folder.
var data = builder.Configuration["DataPath"] ?? Path.Combine(builder.Environment.ContentRootPath, "App_Data");
services.AddControllersWithViews();
// The "TenantSettings" section must exist, because Get returns null for a missing section and
// registering a null instance throws at startup.
services.AddSingleton(builder.Configuration.GetSection("TenantSettings").Get<TenantSettings>());
services.AddSingleton<IPluginCatalog, PluginCatalog>();
services.AddSingleton<IPortalSettingService, PortalSettingService>();
services.AddSingleton<IFeedbackService>(new FeedbackService(Path.Combine(data, "feedback")));
services.AddSingleton<IFileService>(new FileService(Path.Combine(data, "files")));
services.AddSingleton<IEmailService>(new EmailService(Path.Combine(data, "mail"), "portal@localhost"));
services.AddHangfire(configuration => configuration.UseInMemoryStorage());
services.AddHangfireServer();
var app = builder.Build();
app.MapControllerRoute("default", "{controller=Home}/{action=Index}");
app.Run();

public class HomeController : Controller
{
    /// <summary>
    /// The view model goes in as a JSON string; web serializer options match "Title" to the Title
    /// property, and the tests expect it as the page heading.
    /// </summary>
    public IActionResult Index() => ViewComponent("UserFeedBack", new { moduleViewModel = "{\"Title\":\"Gửi phản hồi\"}" });
}
