/*
 * Changes the minimum Serilog log level at run time through a shared LoggingLevelSwitch. The
 * switch field stays unset until SetLoggingLevelSwitch is called, so that call must come before
 * UpdateServerLogLevel.
 */
using Esir.Api;
using Serilog.Core;
using Serilog.Events;
namespace Esir.Core
{
    public class EsirLoggingControllerService:IEsirLoggingControllerService
    {
        private LoggingLevelSwitch _LoggingLevelSwitch;

        public EsirLoggingControllerService()
        {
        }
        public void SetLoggingLevelSwitch(LoggingLevelSwitch loggingLevelSwitch)
        {
            _LoggingLevelSwitch = loggingLevelSwitch; 
        }

        public void UpdateServerLogLevel(EsirLogLevel logLevel)
        {
            // Debug and Error map directly and Info maps to Information; any other value also
            // falls back to Information.
            _LoggingLevelSwitch.MinimumLevel = logLevel switch
            {
                EsirLogLevel.Debug => LogEventLevel.Debug,
                EsirLogLevel.Info => LogEventLevel.Information,
                EsirLogLevel.Error => LogEventLevel.Error,
                _ => LogEventLevel.Information
            };
        }
    }
}
