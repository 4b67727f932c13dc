// Stands in for the configuration of the outside fiscal signing device (SDC); bound from the "Sdc" section.
using Esir.Api.Sdc;

namespace SdcService;

public class SdcSettings
{
    public string Pin { get; set; } = "1234";
    public int PinTries { get; set; } = 5;
    public string Uid { get; set; } = "DEMO0001";
    public string Mrc { get; set; } = "";
    public string BusinessName { get; set; } = "";
    public string LocationName { get; set; } = "";
    public string Address { get; set; } = "";
    public string District { get; set; } = "";
    public string Tin { get; set; } = "";
    /// <summary>File (beside the program unless rooted) keeping counters and signed invoices; empty keeps them in memory.</summary>
    public string StateFile { get; set; } = "";
    public string VerificationBaseUrl { get; set; } = "http://localhost:7500/v/";
    public TaxRateGroup[] TaxRateGroups { get; set; } = [];
}
