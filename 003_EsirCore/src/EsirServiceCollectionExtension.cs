/*
 * Registers the core services in a dependency injection container. Singletons share one instance
 * for the container's lifetime, while the transient registrations give a new instance on every
 * resolution.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Esir.Core;

public static class EsirServiceCollectionExtension
{
    public static void AddEsirCoreServices(this IServiceCollection services)
    {
        services.AddSingleton<IEsirSettingsService, EsirSettingsService>();
        services.AddSingleton<IEsirLoggingControllerService, EsirLoggingControllerService>();
        services.AddSingleton<IFileProcessorService, FileProcessorService>();

        services.AddSingleton<Licencing.IEsirCheckLicenceService, Licencing.EsirCheckLicenceService>();

        services.AddSingleton<IEsirAppSettingsService, EsirAppSettingsService>();
        services.AddSingleton<ISdcHttpClientFactory, SdcHttpClientFactory>();

        services.AddSingleton<Licencing.IEsirLicencingService, Licencing.EsirLicencingService>();
        services.AddSingleton<Licencing.IEsirDeviceIdService, Licencing.EsirDeviceIdService>();

        // A singleton that takes one of these transient services, such as FileProcessorService
        // with IEsirRequestProcessor, keeps the single instance it received when it was created.
        services.AddTransient<ISdcApiCalls, SdcApiCalls>();
        services.AddTransient<IEsirRequestProcessor, EsirRequestProcessor>();
        services.AddTransient<ICertificateRepo, CertificateRepo>();
        services.AddTransient<IPrintingService, PrintingService>();

        services.AddSingleton<IReportService, ReportService>();
    }
}
