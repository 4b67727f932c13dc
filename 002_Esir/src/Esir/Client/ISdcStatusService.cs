namespace Esir.Client;

public interface ISdcStatusService
{
    /// <summary>
    /// Whether the signing device answered the last check.
    /// </summary>
    bool Attention { get; }
}
