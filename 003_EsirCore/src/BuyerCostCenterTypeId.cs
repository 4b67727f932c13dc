/*
 * Holds the default catalogue of buyer cost-center identifier types, each a numeric Id paired with
 * a display label; every new instance starts with these eight entries and the settable property
 * lets callers replace them. Ids 20 and 21 also appear in BuyerTypeId with other labels.
 */
using Esir.Api;

namespace Esir.Core
{
    public class BuyerCostCenterTypeId
    {
        public List<BuyerType> BuyerCostCenterTypesId { get; set; } = new List<BuyerType>
        {
            //Dodato je default stanje za Id mesta troška kupca
            new BuyerType{ Id = 20, Value = "Broj SNPDV"},
            new BuyerType{ Id = 21, Value = "Broj LNPDV"},
            new BuyerType{ Id = 30, Value = "Broj PPO-PDV"},
            new BuyerType{ Id = 31, Value = "Broj ZPPO-PDV"},
            new BuyerType{ Id = 32, Value = "Broj MPPO-PDV"},
            new BuyerType{ Id = 33, Value = "Broj IPPO-PDV"},
            new BuyerType{ Id = 50, Value = "Broj korporacijske kartice"},
            new BuyerType{ Id = 60, Value = "Vremenski period, kalendarski mesec"}

        };

    }
}
