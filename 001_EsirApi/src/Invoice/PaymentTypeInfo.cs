/*
 * Holds sale and refund amounts for one payment type and transaction type. The display text and
 * the net total are computed from them.
 */
using Esir.Api.Sdc;
using static System.Net.Mime.MediaTypeNames;

namespace Esir.Api.Invoice
{
    public class PaymentTypeInfo

    {

        public PaymentType PaymentType { get; set; }
        /// <summary>
        /// A new wrapper is built on every read, so the text always follows the current
        /// PaymentType.
        /// </summary>
        public string PaymentTypeText => new PaymentTypeEnumWrapper(PaymentType).PaymentTypeText;
        public TransactionType TransactionType { get; set; }
        /// <summary>
        /// za opciju prihoda
        /// </summary>
        public decimal SaleAmount { get; set; }
        /// <summary>
        /// za opciju rashoda
        /// </summary>
        public decimal RefundAmount { get; set; }

        /// <summary>
        /// Sale 300 with refund 50 gives 250.
        /// </summary>
        public decimal Total => SaleAmount - RefundAmount;
    }
}
