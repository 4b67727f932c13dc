/*
 * Holds the result of signing an invoice: signer IDs, counters, verification data, tax items and
 * seller details. InvoiceCounter and InvoiceNumber follow the same patterns as the print model, so
 * values can be copied across directly.
 */
namespace Esir.Api.Sdc
{
    public class SignInvoiceResponse
    {
        public string RequestedBy { get; set; }
        public string SignedBy { get; set; }
        public string SdcDateTime { get; set; }
        /// <summary>
        /// TransactionTypeCounter 5 and TotalCounter 12 with no extension give "5/12".
        /// </summary>
        public string InvoiceCounter => $"{TransactionTypeCounter}/{TotalCounter}{InvoiceCounterExtension}";
        public string InvoiceCounterExtension { get; set; }
        /// <summary>
        /// RequestedBy "R1", SignedBy "S1" and TotalCounter 12 give "R1-S1-12".
        /// </summary>
        public string InvoiceNumber => $"{RequestedBy}-{SignedBy}-{TotalCounter}";
        public string VerificationUrl { get; set; }
        public string VerificationQRCode { get; set; }
        public string Journal { get; set; }
        public uint TotalCounter { get; set; }
        public uint TransactionTypeCounter { get; set; }
        public decimal TotalAmount { get; set; }
        public string EncryptedInternalData { get; set; }
        public string Signature { get; set; }
        public SignInvoiceTaxItem[] TaxItems { get; set; }
        public string BusinessName { get; set; }
        public string LocationName { get; set; }
        public string Address { get; set; }
        public string Tin { get; set; }
        public string District { get; set; }
        public int TaxGroupRevision { get; set; }
        public string Mrc { get; set; }
        public string Messages { get; set; }
    }
}
