/*
 * Checks user, item, payment-type, settings and invoice-request models, returning a flag and
 * Serbian error text through an out parameter. The user check collects every failure in a list;
 * the item and payment-type checks run every test, but each later failure overwrites errorMsg, so
 * only the last message survives. The invoice-request check stops at the first failure in a fixed
 * order and needs the set of known tax labels; its buyer-id rule is handled by ValidateBuyerId,
 * which splits the id with EsirUtils.SplitByFirstSeparator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Esir.Api;
using Esir.Api.Sdc;
namespace Esir.Core
{
    public class ModelValidator
    {
        /// <summary>
        /// All three checks run regardless of earlier failures, so errorMsgs lists every empty
        /// field; a true result goes with an empty list.
        /// </summary>
        public static bool IsValid(Esir.Api.User.User userModel, out List<string> errorMsgs)
        {
            List<string> errorMsgsList = new List<string>();
            bool isValid = true;

            if (string.IsNullOrWhiteSpace(userModel.Name))
            {
                isValid = false;
                errorMsgsList.Add("Greška korisničko ime i prezime mora biti popunjeno!");
            }

            if (string.IsNullOrWhiteSpace(userModel.Password))
            {
                isValid = false;
                errorMsgsList.Add("Lozinka ime mora biti popunjena!");
            }

            if (string.IsNullOrWhiteSpace(userModel.Username))
            {
                isValid = false;
                errorMsgsList.Add("Korisničko ime  mora biti popunjeno!");
            }

            errorMsgs = errorMsgsList;
            return isValid;
        }

        /// <summary>
        /// Every check runs, but errorMsg keeps only the message of the last failed one; e.g. an
        /// empty code plus a missing measurement unit reports only the unit message. item.Labels
        /// must not be null, because Any() is called on it.
        /// </summary>
        public static bool IsValid(EsirItem item, out string errorMsg)
        {
            errorMsg = "";
            bool isValid = true;
            if (string.IsNullOrWhiteSpace(item.Code))
            {
                isValid = false;
                errorMsg = "Šifra artikla mora biti popunjena!";
            }

            if (string.IsNullOrWhiteSpace(item.Name))
            {
                isValid = false;
                errorMsg = "Ime artikla mora biti popunjeno!";
            }

            // A zero price passes; only negative prices fail.
            if (item.UnitPrice < 0)
            {
                isValid = false;
                errorMsg = "Cena artikla ne sme biti negativna!";
            }

            if (!item.Labels.Any())
            {
                isValid = false;
                errorMsg = "Artikal mora imati poresku stopu!";
            }

            if (string.IsNullOrWhiteSpace(item.MeasurementUnit))
            {
                isValid = false;
                errorMsg = "Merna jedinica mora biti popunjena!";
            }

            return isValid;
        }

        /// <summary>
        /// As with items, a missing name message overwrites a missing id message.
        /// </summary>
        public static bool IsValid(EsirPaymentType paymentType, out string errorMsg)
        {
            errorMsg = "";
            bool isValid = true;
            if (string.IsNullOrWhiteSpace(paymentType.PaymentId))
            {
                isValid = false;
                errorMsg = "Šifra načina plaćanja mora biti popunjena!";
            }

            if (string.IsNullOrWhiteSpace(paymentType.Name))
            {
                isValid = false;
                errorMsg = "Naziv načina plaćanja mora biti popunjen!";
            }

            return isValid;
        }

        public static bool IsValid(Esir.Api.EsirSettings esirSettings, out string errorMsg)
        {
            errorMsg = "";
            bool isValid = true;
            if (string.IsNullOrWhiteSpace(esirSettings.SdcServiceHost))
            {
                isValid = false;
                errorMsg = "Sdc servis host  mora biti popunjen!";
            }
            return isValid;
        }

        /// <summary>
        /// Returns at the first failure in this order: label set, advance-payment pair, buyer id,
        /// refund buyer, payments, items, referent document number. esirLabels must hold the known
        /// tax labels; an empty set fails before the request is examined.
        /// </summary>
        public static bool IsValid(IssueInvoiceRequest request, out string errorMsg, HashSet<string> esirLabels)
        {
            errorMsg = "";

            if (!esirLabels.Any())
            {
                errorMsg = "Esir poreske stope nisu inicijalizovane";
                return false;
            }

            // AdvancedPaymentAmount and AdvancedPaymentTaxAmount must be both set or both null;
            // either one alone fails, each with its own message.
            if (request.AdvancedPaymentAmount != null)
            {
                if(request.AdvancedPaymentTaxAmount == null)
                {
                    errorMsg = "Račun nema ispravno popunjen porez za avans";
                    return false;
                }
            }

            if (request.AdvancedPaymentTaxAmount != null)
            {
                if (request.AdvancedPaymentAmount == null)
                {
                    errorMsg = "Račun nema ispravno popunjeno polje plaćeno avansom";
                    return false;
                }
            }

            // A present buyer id must pass the format check; a missing one is rejected only for
            // refunds, just below.
            if (!string.IsNullOrEmpty(request.BuyerId))
            {
                if(!ValidateBuyerId(request.BuyerId))
                {
                    errorMsg = "Račun nema ispravno popunjen ID kupca: " + request.BuyerId;
                    return false;
                }
            }

            if (string.IsNullOrEmpty(request.BuyerId) && request.TransactionType == TransactionType.Refund)
            {
                errorMsg = "Račun refundacija mora imati popunjeno polje BuyerId!";
                return false;
            }

            if (request.Payment == null || !request.Payment.Any())
            {
                errorMsg = "Račun mora imati bar jedan nacin plaćanja!";
                return false;
            }

            if (request.Items == null || !request.Items.Any())
            {
                errorMsg = "Račun mora imati bar jedan artikal!";
                return false;
            }

            // Items are checked one by one, and the first bad field of the first bad item ends
            // validation. Zero price, quantity and total are accepted; only negative values fail.
            foreach (var item in request.Items)
            {
                if (string.IsNullOrEmpty(item.Name))
                {
                    errorMsg = "Artikal " + item.Name + " mora imati ime!";
                    return false;
                }
                if (item.Labels == null || !item.Labels.Any())
                {
                    errorMsg = "Artikal " + item.Name + " mora imati bar jednu labelu!";
                    return false;
                }

                // Each label must be in esirLabels; matching uses whatever comparer the caller
                // built the set with.
                foreach (var label in item.Labels)
                {
                    if(!esirLabels.Contains(label))
                    {
                        errorMsg = $"Artikal {item.Name} ima nepostojeću labelu {label}!";
                        return false;
                    }
                }

                if (string.IsNullOrEmpty(item.MeasurementUnit))
                {
                    errorMsg = "Artikal " + item.Name + " mora imati mernu jedinicu!";
                    return false;
                }
                if (item.UnitPrice < 0)
                {
                    errorMsg = "Artikal " + item.Name + " ne sme imati negativnu cenu!";
                    return false;
                }
                if (item.Quantity < 0)
                {
                    errorMsg = "Artikal " + item.Name + " ne sme imati negativnu količinu!";
                    return false;
                }
                if (item.TotalAmount < 0)
                {
                    errorMsg = "Iznos artikla " + item.Name + " ne sme biti negativan!";
                    return false;
                }
            }

            // Refunds must carry a referent document number; for other transaction types it is
            // optional, but when given it must still match the format below.
            if (request.TransactionType == TransactionType.Refund)
            {
                if (string.IsNullOrEmpty(request.ReferentDocumentNumber))
                {
                    errorMsg = "Račun mora imati popunjen ReferendDocumentNumber!";
                    return false;
                }
            }

            if (!string.IsNullOrEmpty(request.ReferentDocumentNumber))
            {
                // Expects eight letters or digits, a hyphen, eight more, a hyphen, then one
                // character of any kind followed by up to six digits. E.g. "AB12CD34-EF56GH78-120"
                // matches as '1' plus "20", and a seven-digit tail matches, while an eight-digit
                // tail fails.
                var regex = new Regex("^[a-zA-Z0-9]{8}-[a-zA-Z0-9]{8}-.\\d{0,6}$");
                if (!regex.IsMatch(request.ReferentDocumentNumber))
                {
                    errorMsg = "Referentni broj računa nije u odgovarajućem formatu!";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Blank ids fail, as do ids where either part from splitting on ':' is empty. Type "10"
        /// needs exactly nine digits after the separator and "11" exactly thirteen; any other type
        /// passes unchecked. E.g. "10:123456789" passes, "10:12345678" fails and "12:abc" passes.
        /// </summary>
        private static bool ValidateBuyerId(string buyerId)
        {
            if (string.IsNullOrWhiteSpace(buyerId))
            {
                return false;
            }

            var (buyerType, buyerName) = EsirUtils.SplitByFirstSeparator(buyerId, ':');
            if (string.IsNullOrEmpty(buyerType) || string.IsNullOrEmpty(buyerName))
            {
                return false;
            }

            string patternFor9Digits = "^[0-9]{9}$";
            string patternFor13Digits = "^[0-9]{13}$";
            var isValid = buyerType switch
            {
                "10" => Regex.IsMatch(buyerName, patternFor9Digits),
                "11" => Regex.IsMatch(buyerName, patternFor13Digits),
                _=> true
            };

            return isValid;
        }
    }
}
