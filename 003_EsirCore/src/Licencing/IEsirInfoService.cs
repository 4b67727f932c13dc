namespace Esir.Core.Licencing;

/// <summary>
/// Gives the program's version information.
/// </summary>
public interface IEsirInfoService
{
    Info.EsirInfo GetInfo();
}
