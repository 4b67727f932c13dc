/*
 * Reports the current EsirStatus through a single async call.
 */
using Esir.Api;
using System.Threading.Tasks;

namespace Esir.Core;

public interface IEsirStatusService
{
    Task<EsirStatus> GetStatus();
}
