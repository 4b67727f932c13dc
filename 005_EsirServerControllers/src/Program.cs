using System.Text.Json.Serialization;
using Esir.Core;
using Esir.Core.Exceptions;
using Esir.Core.Licencing;
using Esir.Core.Printer;
using Esir.Persistence.SQLite;
using Microsoft.AspNetCore.Diagnostics;
using Serilog;
using Serilog.Core;

var pathProvider = new DefaultEsirPathProvider();
var levelSwitch = new LoggingLevelSwitch();
Log.Logger = new LoggerConfiguration()
    .MinimumLevel.ControlledBy(levelSwitch)
    .WriteTo.Console()
    .WriteTo.File(Path.Combine(pathProvider.AbsoluteLogPath, pathProvider.LogFileName), rollingInterval: RollingInterval.Day)
    .CreateLogger();

var builder = WebApplication.CreateBuilder(args);
builder.Host.UseSerilog();
// The client is served from the build output too, not only from a published folder.
builder.WebHost.UseStaticWebAssets();

var services = builder.Services;
services.AddEsirCoreServices();
services.AddSingleton<IEsirPathProvider>(pathProvider);
services.AddSingleton<IEsirPersistenceService, EsirSQLitePersistenceService>();
services.AddSingleton<IEsirStatusService, EsirStatusService>();
services.AddSingleton<IEsirInfoService, EsirInfoService>();
services.AddSingleton<IUserService, UserService>();
services.AddSingleton<IEsirQrCodeGenerator, EsirQrCodeGenerator>();
services.AddSingleton<IReportGenerator, PdfReportGenerator>();
if (OperatingSystem.IsWindows())
{
    services.AddSingleton<IPrinter, WinPrinter>();
}
else
{
    // The local printer is absent off Windows: a stand-in saves each PDF into a folder.
    services.AddSingleton<IPrinter, LocalPrinter.PdfFolderPrinter>();
}
services.AddHttpClient("sdcServer");
services.AddHttpClient<IPrintingService, PrintingService>();
// The API types were written without nullable annotations: a string left null is not a missing field.
services.AddControllers(options => options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true).AddJsonOptions(options =>
{
    options.JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter());
    options.JsonSerializerOptions.PropertyNameCaseInsensitive = true;
});

var app = builder.Build();

// An exception from an action answers with the error response the request processor builds.
app.UseExceptionHandler(error => error.Run(async context =>
{
    var exception = context.Features.Get<IExceptionHandlerFeature>()!.Error;
    var response = context.RequestServices.GetRequiredService<IEsirRequestProcessor>().CreateErrorResponse(exception);
    context.Response.StatusCode = exception is EsirValidationException ? StatusCodes.Status400BadRequest : StatusCodes.Status500InternalServerError;
    await context.Response.WriteAsJsonAsync(response);
}));
app.UseBlazorFrameworkFiles();
app.UseStaticFiles();
app.MapControllers();
app.MapFallbackToFile("index.html");

await app.Services.GetRequiredService<IEsirPersistenceService>().InitializeAsync();
var settingsService = app.Services.GetRequiredService<IEsirSettingsService>();
await settingsService.RefreshSettingsAsync();
var loggingController = app.Services.GetRequiredService<IEsirLoggingControllerService>();
loggingController.SetLoggingLevelSwitch(levelSwitch);
loggingController.UpdateServerLogLevel(settingsService.GetSettings().LogLevel);
await app.Services.GetRequiredService<IEsirLicencingService>().InitializeAsync();

var stopping = app.Lifetime.ApplicationStopping;
_ = Task.Run(() => app.Services.GetRequiredService<IFileProcessorService>().RunAsync(stopping));
_ = Task.Run(() => app.Services.GetRequiredService<IEsirCheckLicenceService>().RunAsync(stopping));

if (string.IsNullOrEmpty(app.Configuration["urls"]))
{
    app.Urls.Add($"http://localhost:{settingsService.GetSettings().Port}");
}

await app.RunAsync();

public partial class Program;
