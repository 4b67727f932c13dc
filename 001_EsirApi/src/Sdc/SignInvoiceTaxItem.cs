/*
 * Holds one tax line returned by signing. CategoryType is nullable and may be absent.
 */
namespace Esir.Api.Sdc
{
    public class SignInvoiceTaxItem
    {
        public string Label { get; set; }
        public string CategoryName { get; set; }
        public int? CategoryType { get; set; }
        public decimal Rate { get; set; }
        public decimal Amount { get; set; }
    }
}
