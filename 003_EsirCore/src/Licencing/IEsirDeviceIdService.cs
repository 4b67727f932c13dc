namespace Esir.Core.Licencing;

/// <summary>
/// Gives the id of the device the program runs on.
/// </summary>
public interface IEsirDeviceIdService
{
    string GetDeviceId();
}
