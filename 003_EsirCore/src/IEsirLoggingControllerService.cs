/*
 * Controls server logging through a Serilog LoggingLevelSwitch and a call that changes the server
 * log level.
 */
using Esir.Api;
using Serilog.Core;

namespace Esir.Core;

public interface IEsirLoggingControllerService
{
    void SetLoggingLevelSwitch(LoggingLevelSwitch loggingLevelSwitch);
    void UpdateServerLogLevel(EsirLogLevel logLevel);
}
