namespace Esir.Core.Licencing;

/// <summary>
/// Re-verifies the stored licence in the background until cancelled.
/// </summary>
public interface IEsirCheckLicenceService
{
    Task RunAsync(CancellationToken ct);
}
