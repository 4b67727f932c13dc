/*
 * Prepares a per-payment-type total table that starts with every PaymentType value at zero.
 * Callers can then add to existing keys and do not need to check whether a key is present.
 */
using Esir.Api.EnumWrappers;
using Esir.Api.Sdc;
using System;
using System.Collections.Generic;

namespace Esir.Api.Invoice
{
    public class EsirInvoicePaymentTypeReportView
    {
        public EsirInvoicePaymentTypeReportView()
        {
            PaymentTypesTotalAmount = new Dictionary<string, decimal>();

            foreach (PaymentType paymentType in Enum.GetValues(typeof(PaymentType)))
            {
                // Keys are the wrapper's display text. Dictionary.Add throws if two enum values
                // produce the same text.
                PaymentTypesTotalAmount.Add(new PaymentTypeEnumWrapper(paymentType).PaymentTypeText, 0);
            }

        }

        public Dictionary<string, decimal> PaymentTypesTotalAmount { get; set; }
    }
}
