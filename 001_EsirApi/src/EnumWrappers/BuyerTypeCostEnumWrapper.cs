/*
 * Wraps an optional BuyerTypeCost value and turns it into printable text and an integer code. Both
 * read-only properties read the same BuyerCost field, so they always agree on which case applies.
 * An empty wrapper yields empty text and code 0 rather than throwing. Any value not listed in a
 * switch throws NotSupportedException, so a case added to the enum must also be added to both
 * switches here.
 */
using System;

namespace Esir.Api.EnumWrappers
{
    public class BuyerTypeCostEnumWrapper
    {
        public BuyerTypeCost? BuyerCost { get; set; }

        public BuyerTypeCostEnumWrapper()
        {
        }

        public BuyerTypeCostEnumWrapper(BuyerTypeCost buyerTypeEnum)
        {
            BuyerCost = buyerTypeEnum;
        }

        /// <summary>
        /// Display text for the wrapped value, for example Broj_PPO_PDV gives "Broj PPO-PDV".
        /// </summary>
        public string BuyerTypeCostEnumText
        {
            get
            {
                if (!BuyerCost.HasValue)
                    return string.Empty;

                return BuyerCost.Value switch
                {
                    BuyerTypeCost.Broj_SNPDV => "Broj SNPDV",
                    BuyerTypeCost.Broj_LNPDV => "Broj LNPDV",
                    BuyerTypeCost.Broj_PPO_PDV => "Broj PPO-PDV",
                    BuyerTypeCost.Broj_ZPPO_PDV => "Broj ZPPO-PDV",
                    BuyerTypeCost.Broj_MPPO_PDV => "Broj MPPO-PDV",
                    BuyerTypeCost.Broj_IPPO_PDV => "Broj IPPO-PDV",
                    BuyerTypeCost.Broj_korporacijske_kartice => "Broj korporacijske kartice",
                    BuyerTypeCost.Vremenski_period_kalendarski_mesec => "Vremenski period, kalendarski mesec",
                    _ => throw new NotSupportedException()
                };
            }
        }

        /// <summary>
        /// Numeric code for the wrapped value, for example Broj_korporacijske_kartice gives 50 and
        /// an empty wrapper gives 0.
        /// </summary>
        public int BuyerTypeCostValue
        {
            get
            {
                if (!BuyerCost.HasValue)
                    return 0;

                return BuyerCost.Value switch
                {
                    BuyerTypeCost.Broj_SNPDV => 20,
                    BuyerTypeCost.Broj_LNPDV => 21,
                    BuyerTypeCost.Broj_PPO_PDV => 30,
                    BuyerTypeCost.Broj_ZPPO_PDV => 31,
                    BuyerTypeCost.Broj_MPPO_PDV => 32,
                    BuyerTypeCost.Broj_IPPO_PDV => 33,
                    BuyerTypeCost.Broj_korporacijske_kartice => 50,
                    BuyerTypeCost.Vremenski_period_kalendarski_mesec => 60,
                    _ => throw new NotSupportedException()
                };
            }
        }
    }
}
