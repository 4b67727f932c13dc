/*
 * Runs file processing as one async call that takes a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Esir.Core;

public interface IFileProcessorService
{
    Task RunAsync(CancellationToken ct);
}
