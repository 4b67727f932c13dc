/*
 * Loads and saves app settings as indented JSON in the file named by the path provider. Property
 * names match without regard to case, and enums are written as their names. LoadSettings returns a
 * new default object when the file is absent. UpdateSettings saves through SaveSettings, which
 * creates the folder, overwrites the file and then raises SettingsChanged.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using Esir.Api;

namespace Esir.Core;

public class EsirAppSettingsService : IEsirAppSettingsService
{
    static JsonSerializerOptions _JsonSerializerOptions;
    private readonly IEsirPathProvider _PathProvider;
    public event EventHandler SettingsChanged;
    public EsirAppSettingsService(IEsirPathProvider pathProvider)
    {
        // The options field is static, so each new service replaces the options for all instances.
        _JsonSerializerOptions = new JsonSerializerOptions()
        {
            PropertyNameCaseInsensitive = true,
            WriteIndented = true,
        };
        _JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter());
        _PathProvider = pathProvider;
    }
    public EsirAppSettings LoadSettings()
    {
        EsirAppSettings result = new();
        if (File.Exists(_PathProvider.AbsoluteSettingsFilePath))
        {
            result = JsonSerializer.Deserialize<EsirAppSettings>(File.ReadAllText(_PathProvider.AbsoluteSettingsFilePath), _JsonSerializerOptions);
        }

        return result;
    }

    public void UpdateSettings(EsirAppSettings settings)
    {
        SaveSettings(settings);
    }

    private void SaveSettings(EsirAppSettings settings)
    {
        Directory.CreateDirectory(_PathProvider.AbsoluteSettingsPath);
        File.WriteAllText(_PathProvider.AbsoluteSettingsFilePath, JsonSerializer.Serialize(settings, _JsonSerializerOptions));
        SettingsChanged?.Invoke(this, EventArgs.Empty);
    }

}
