/*
 * Loads and updates application settings and exposes a SettingsChanged event for subscribers.
 */
using System;

namespace Esir.Core
{
    public interface IEsirAppSettingsService
    {
        event EventHandler SettingsChanged;
        EsirAppSettings LoadSettings();
        void UpdateSettings(EsirAppSettings esirSettings);
    }
}
