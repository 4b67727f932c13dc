/*
 * Static helpers for rounding, invoice labels, string splitting and MD5 hex hashing.
 */
using Esir.Api.Sdc;

namespace Esir.Core
{
	public static class EsirUtils
	{
		public static decimal RoundToDecimals(this decimal value, int noOfDecimals = 4)
		{
			// AwayFromZero rounds midpoints outward, so 2.34565 becomes 2.3457 where banker's
			// rounding would give 2.3456.
			var result = Math.Round(value, noOfDecimals, MidpointRounding.AwayFromZero);
			return result;
		}

		public static string GetInvoiceTypeTextInfo(InvoiceType invoiceType)
		{
			return invoiceType switch
			{
				InvoiceType.Normal => "NORMAL",
				InvoiceType.ProForma => "PROFORMA",
				InvoiceType.Copy => "COPY",
				InvoiceType.Training => "TRAINING",
				InvoiceType.Advance => "ADVANCE",
				_ => throw new ArgumentOutOfRangeException(nameof(invoiceType), $"Not expected value {invoiceType}"),
			};
		}

		public static string GetInvoiceTransactionTypeTextInfo(TransactionType transactionType)
		{

			return transactionType switch
			{
				TransactionType.Sale => "SALE",
				TransactionType.Refund => "REFUND",
				_ => throw new ArgumentOutOfRangeException(nameof(transactionType), $"Not expected value {transactionType}"),
			};
		}

		public static string GetInvoiceExtensionTextInfo(InvoiceType invoiceType, TransactionType transactionType)
		{
			// Joins the first letters of both labels, e.g. Normal and Sale give "NS", and Copy and
			// Refund give "CR"; an unlisted value throws ArgumentOutOfRangeException.
			return $"{GetInvoiceTypeTextInfo(invoiceType)?[0]}{GetInvoiceTransactionTypeTextInfo(transactionType)[0]}";
		}

		internal static bool IsInt(decimal d)
		{
			// A remainder of zero means there is no fraction: 5.00 gives true, while 5.5 and -2.5
			// give false.
			return d % 1 == decimal.Zero;
		}

		/// <returns>Returns the rest of the string (after separator) when a first separator is found</returns>
		public static (string key, string value) SplitByFirstSeparator(string? data, char separator = ':')
		{
            // Null, empty or separator-less input yields two empty strings; only the first
            // separator splits, so "a:b:c" gives ("a", "b:c").
            if (String.IsNullOrEmpty(data))
            {
                return ("", "");
            }
            var colonIndex = data.IndexOf(separator);
            if (colonIndex == -1)
            {
                return ("", "");
            }
            string key = data.Substring(0, colonIndex);
            string value = data.Substring(colonIndex + 1, data.Length - colonIndex - 1);

            return (key, value);
        }

        public static string GenerateMD5Hash(string password)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(password);
                byte[] hashBytes = md5.ComputeHash(inputBytes);
                // BitConverter writes uppercase hex pairs joined by dashes; removing the dashes
                // leaves 32 characters for the 16-byte digest.
                return BitConverter.ToString(hashBytes).Replace("-", string.Empty);
            }
        }

    }





}
