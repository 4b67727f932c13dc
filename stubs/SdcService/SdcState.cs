// Stands in for the outside fiscal signing device (SDC): what it keeps across restarts, so its
// counters and invoice numbers never repeat.
namespace SdcService;

public class SdcState
{
    public uint TotalCounter { get; set; }
    public string? LastInvoiceNumber { get; set; }
    public Dictionary<string, uint> TypeCounters { get; set; } = new();
    public Dictionary<string, string> SignedByRequestId { get; set; } = new();
}
