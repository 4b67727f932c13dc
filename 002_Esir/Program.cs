using Esir.Client;
using Esir.Client.Services;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using MudBlazor.Services;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");

builder.Services.AddMudServices();
// The server serves this client, so the API is at the page's own origin.
builder.Services.AddScoped(_ => new HttpClient { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });
builder.Services.AddScoped<IEsirApiCalls, EsirApiCalls>();
builder.Services.AddScoped<IAuthenticationService, AuthenticationService>();
builder.Services.AddScoped<ILocalStorageService, LocalStorageService>();
builder.Services.AddScoped<ISessionStorageService, SessionStorageService>();
builder.Services.AddScoped<ISdcStatusService, SdcStatusService>();
builder.Services.AddScoped<IEsirQrCodeGeneratorService, EsirQrCodeGeneratorService>();

var host = builder.Build();
// Restores the signed-in user saved by an earlier visit before the first page renders.
await host.Services.GetRequiredService<IAuthenticationService>().Initialize();
await host.RunAsync();
