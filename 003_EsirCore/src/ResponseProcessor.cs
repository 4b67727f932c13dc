/*
 * Builds plain-text .rsp answer files for processed command files, as key-value lines whose keys
 * are padded to a fixed column. Each Process method turns one result into a list of lines, either
 * directly for simple OK or Failed answers or through a matching Format method, then hands the
 * list to WriteResponse. WriteResponse names the output after the command file and writes it into
 * the configured output folder, replacing any earlier file of that name. Shared helpers produce
 * the padded lines, separator and empty lines, and culture-independent decimal and bool text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Esir.Api;
using Esir.Api.Sdc;
namespace Esir.Core
{
    /// <summary>
    /// Write output for application command that are used by the application cmd script
    /// </summary>
    public class ResponseProcessor
    {
        /// <summary>
        /// Keys are padded to this width so values line up in one column; keys of 30 characters or
        /// more get no padding and run straight into the value.
        /// </summary>
        public const int KEY_LENGTH = 30; //Longest key text length

        public static string GetKeyValueLine(string key, string value)
        {
            // E.g. key "City" and value "Main" give "City", 26 spaces, then "Main". A null key
            // makes PadRight yield null, so the line is only the value; a null value leaves just
            // the padded key.
            return key?.PadRight(KEY_LENGTH) + value;
        }

        /// <summary>
        /// Create a line which is formatted as a comment
        /// </summary>
        public static string GetCommentLine()
        {
            return $"------------------";
        }

        /// <summary>
        /// Create an empty line
        /// </summary>
        public static string GetEmptyLine()
        {
            return $"";
        }

        /// <summary>
        /// Create a file with the response in .rsp format
        /// </summary>
        internal static void ProcessCreateInvoiceResponse(IssueInvoiceResponse response, string fileForProcessing, EsirSettings settings)
        {
            var formattedResponse = FormatIssueInvoiceResponse(response);
            WriteResponse(fileForProcessing, settings, formattedResponse);
        }

        /// <summary>
        /// Create a file with the response in .rsp format
        /// </summary>
        internal static void ProcessVerifyPinResponse(string response, string fileForProcessing, EsirSettings settings)
        {
            // The raw response string becomes the single Response value, with no header line.
            var lines = new List<string>()
            {
                GetKeyValueLine("Response", response)
            };

            WriteResponse(fileForProcessing, settings, lines);
        }

        /// <summary>
        /// Create a file with the response in .rsp format
        /// </summary>
        internal static void ProcessAttentionResponse(string fileForProcessing, EsirSettings settings)
        {
            var lines = new List<string>()
            {
                GetKeyValueLine("Response", "OK")
            };

            WriteResponse(fileForProcessing, settings, lines);
        }

        /// <summary>
        /// Create a file with the response in .rsp format
        /// </summary>
        internal static void ProcessGetStatusResponse(EsirStatus response, string fileForProcessing, EsirSettings settings)
        {
            var formattedResponse = FormatGetStatusResponse(response);
            WriteResponse(fileForProcessing, settings, formattedResponse);
        }

        /// <summary>
        /// Create a file with the response in .rsp format
        /// </summary>
        internal static void ProcessGetCurrentTaxRatesResponse(TaxRateGroup response, string fileForProcessing, EsirSettings settings)
        {
            var formattedResponse = FormatGetCurrentTaxRatesResponse(response);
            WriteResponse(fileForProcessing, settings, formattedResponse);
        }

        /// <summary>
        /// Create a file with the response in .rsp format
        /// </summary>
        internal static void ProcessGetAllTaxRatesResponse(TaxRateGroup[] response, string fileForProcessing, EsirSettings settings)
        {
            var formattedResponse = FormatGetAllTaxRatesResponse(response);
            WriteResponse(fileForProcessing, settings, formattedResponse);
        }

        /// <summary>
        /// Create a file with the response in .rsp format
        /// </summary>
        internal static void ProcessImportItemsResponse(string fileForProcessing, EsirSettings settings)
        {
            var lines = new List<string>()
            {
                GetKeyValueLine("Response", "OK")
            };

            WriteResponse(fileForProcessing, settings, lines);
        }

        /// <summary>
        /// Create a file with the response in .rsp format
        /// </summary>
        internal static void ProcessDeleteItemsResponse(string fileForProcessing, EsirSettings settings)
        {
            var lines = new List<string>()
            {
                GetKeyValueLine("Response", "OK")
            };

            WriteResponse(fileForProcessing, settings, lines);
        }

        /// <summary>
        /// Create a file with the response in .rsp format
        /// </summary>
        internal static void ProcessPrintDailyReportResponse(string fileForProcessing, EsirSettings settings)
        {
            // Report answers use the command name as the key, unlike the generic Response key used
            // by attention, import and delete.
            var lines = new List<string>()
            {
                GetKeyValueLine("PrintDailyReportResponse", "OK")
            };

            WriteResponse(fileForProcessing, settings, lines);
        }

        /// <summary>
        /// Create a file with the response in .rsp format
        /// </summary>
        internal static void ProcessPrintPeriodicReportResponse(string fileForProcessing, EsirSettings settings)
        {
            var lines = new List<string>()
            {
                GetKeyValueLine("PrintPeriodicReportResponse", "OK")
            };

            WriteResponse(fileForProcessing, settings, lines);
        }

        /// <summary>
        /// Create a file with the response in .rsp format
        /// </summary>
        internal static void ProcessPrintCashierReportResponse(string fileForProcessing, EsirSettings settings)
        {
            var lines = new List<string>()
            {
                GetKeyValueLine("PrintCashierReportResponse", "OK")
            };

            WriteResponse(fileForProcessing, settings, lines);
        }

        /// <summary>
        /// Create a file with the response in .rsp format
        /// </summary>
        internal static void ProcessGetPeriodicItemsReportResponse(PeriodicItemsReportModel itemsReport, string fileForProcessing, EsirSettings settings)
        {
            var formattedResponse = FormatGetItemsReportResponse(itemsReport);
            WriteResponse(fileForProcessing, settings, formattedResponse);
        }

        /// <summary>
        /// Create a file with the response in .rsp format
        /// </summary>
        internal static void ProcessCashDrawerKickOutResponse(string fileForProcessing, EsirSettings settings)
        {
            var formattedResponse = new List<string>()
            {
                GetKeyValueLine("CashDrawerKickOutResponse", "OK")
            };

            WriteResponse(fileForProcessing, settings, formattedResponse);
        }

        /// <summary>
        /// Create a file with the response in .rsp format
        /// </summary>
        internal static void ProcessCashDrawerKickOutResponseFailed(string fileForProcessing, EsirSettings settings)
        {
            // Same key as the success answer, so a reader tells the two outcomes apart only by the
            // OK or Failed value.
            var formattedResponse = new List<string>()
            {
                GetKeyValueLine("CashDrawerKickOutResponse", "Failed")
            };

            WriteResponse(fileForProcessing, settings, formattedResponse);
        }

        private static void WriteResponse(string fileForProcessing, EsirSettings settings, IEnumerable<string> responseData)
        {
            // Only the bare file name of fileForProcessing is kept, with its extension replaced,
            // e.g. "C:\in\cmd001.txt" becomes "cmd001.rsp" inside the output folder.
            var fileName = Path.GetFileNameWithoutExtension(fileForProcessing) + ".rsp";
            var fullPath = Path.Combine(settings.OutputFolder, fileName);

            // The answer may be the first file in a new output folder.
            Directory.CreateDirectory(settings.OutputFolder);
            // Overwrites any existing file of that name and ends each line with the platform
            // newline.
            File.WriteAllLines(fullPath, responseData);
        }

        private static IEnumerable<string> FormatIssueInvoiceResponse(IssueInvoiceResponse response)
        {
            var lines = new List<string>();
            // A null response yields an empty list, so WriteResponse still creates an empty .rsp
            // file.
            if (response != null)
            {
                lines.Add(GetKeyValueLine("IssueInvoiceResponse", ""));
                lines.Add(GetEmptyLine());

                lines.Add(GetKeyValueLine("Header", ""));
                lines.Add(GetCommentLine());
                lines.Add(GetKeyValueLine("RequestedBy", response.RequestedBy));
                lines.Add(GetKeyValueLine("SignedBy", response.SignedBy));
                lines.Add(GetKeyValueLine("SdcDateTime", response.SdcDateTime));
                // The counter and its extension are written as separate lines, without being
                // joined here.
                lines.Add(GetKeyValueLine("InvoiceCounter", response.InvoiceCounter));
                lines.Add(GetKeyValueLine("InvoiceCounterExtension", response.InvoiceCounterExtension));
                lines.Add(GetKeyValueLine("InvoiceNumber", response.InvoiceNumber));
                lines.Add(GetKeyValueLine("VerificationUrl", response.VerificationUrl));
                lines.Add(GetKeyValueLine("TotalCounter", response.TotalCounter.ToString()));
                lines.Add(GetKeyValueLine("TransactionTypeCounter", response.TransactionTypeCounter.ToString()));
                // Amounts go through FormatDecimal so the decimal mark stays '.' whatever the
                // machine culture.
                lines.Add(GetKeyValueLine("TotalAmount", FormatDecimal(response.TotalAmount)));
                lines.Add(GetKeyValueLine("OrganizationName", response.OrganizationName));
                lines.Add(GetKeyValueLine("Address", response.Address));
                lines.Add(GetKeyValueLine("City", response.City));
                lines.Add(GetKeyValueLine("Tin", response.Tin));
                lines.Add(GetKeyValueLine("LocationName", response.LocationName));
                lines.Add(GetKeyValueLine("InvoiceSentToPrinter", FormatBool(response.InvoiceSentToPrinter)));
                lines.Add(GetEmptyLine());
                // Tax items are written only when the array is present: the count line comes
                // first, each item is numbered from 1, and an empty line separates items but does
                // not follow the last one.
                if (response.TaxItems != null)
                {
                    lines.Add(GetKeyValueLine("TaxItems", response.TaxItems.Length.ToString()));
                    lines.Add(GetCommentLine());
                    var taxItemsLen = response.TaxItems.Length;
                    for (int i = 0; i < taxItemsLen; i++)
                    {
                        SignInvoiceTaxItem item = response.TaxItems[i];
                        lines.Add(GetKeyValueLine("TaxItem", (i + 1).ToString()));
                        lines.Add(GetKeyValueLine("Label", item.Label));
                        lines.Add(GetKeyValueLine("CategoryName", item.CategoryName));
                        lines.Add(GetKeyValueLine("CategoryType", item.CategoryType.ToString()));
                        lines.Add(GetKeyValueLine("Rate", FormatDecimal(item.Rate)));
                        lines.Add(GetKeyValueLine("Amount", FormatDecimal(item.Amount)));
                        if (i != taxItemsLen - 1)
                        {
                            lines.Add(GetEmptyLine());
                        }
                    }
                }
            }

            return lines;
        }

        /// <summary>
        /// The status must not be null, because its fields are read without a check.
        /// </summary>
        private static IEnumerable<string> FormatGetStatusResponse(EsirStatus response)
        {
            var lines = new List<string>()
            {
                GetKeyValueLine("GetStatusResponse", ""),
                GetEmptyLine(),
                GetKeyValueLine("IsPinRequired", FormatBool(response.IsPinRequired)),
                GetKeyValueLine("LastInvoiceNumber", response.LastInvoiceNumber),
                GetKeyValueLine("CardSerialNumber", response.CardSerialNumber)
            };

            return lines;
        }

        private static IEnumerable<string> FormatGetItemsReportResponse(PeriodicItemsReportModel itemsReport)
        {
            var lines = new List<string>()
            {
                GetKeyValueLine("GetItemsReportResponse", ""),
                GetEmptyLine()
            };

            // The title carries the item count, e.g. three sold items give "Sold Items: " padded
            // plus "3"; itemsReport and its Items list must not be null.
            lines.AddRange(FormatItemsReport(itemsReport.Items, GetKeyValueLine("Sold Items: ", itemsReport.Items.Count.ToString())));

            return lines;
        }

        private static IEnumerable<string> FormatItemsReport(List<ReportItem> items, string groupTitle)
        {
            var lines = new List<string>();

            lines.Add(groupTitle);
            lines.Add(GetEmptyLine());

            // Every item block ends with an empty line, including the last. Price and total use
            // "N2" with the current culture, so group separators and the decimal mark follow
            // machine settings, unlike FormatDecimal.
            for (int i = 0; i < items.Count; i++)
            {
                lines.Add(GetKeyValueLine("Sold Item:", (i + 1).ToString()));
                lines.Add(GetKeyValueLine("Item Name:", items[i].Name));
                lines.Add(GetKeyValueLine("Item Code:", items[i].Code));
                lines.Add(GetKeyValueLine("Item Price:", items[i].UnitPrice.ToString("N2")));
                lines.Add(GetKeyValueLine("Item Quantity:", items[i].Quantity.ToString()));
                // The line total is recomputed as quantity times unit price, e.g. 2.5 × 4.00 gives
                // "10.00" under an English culture.
                lines.Add(GetKeyValueLine("Total Price:", (items[i].Quantity * items[i].UnitPrice).ToString("N2")));
                lines.Add(GetEmptyLine());
            }

            return lines;
        }

        private static IEnumerable<string> FormatGetCurrentTaxRatesResponse(TaxRateGroup currentTaxRates)
        {
            var lines = new List<string>()
            {
                GetKeyValueLine("GetCurrentTaxRatesResponse", ""),
                GetEmptyLine()
            };

            // The current group is laid out like one entry of the all-groups list, only under a
            // CurrentTaxGroup title.
            lines.AddRange(FormatTaxRateGroup(currentTaxRates, GetKeyValueLine("CurrentTaxGroup", "")));

            return lines;
        }

        private static IEnumerable<string> FormatGetAllTaxRatesResponse(TaxRateGroup[] allTaxRates)
        {
            var lines = new List<string>();

            lines.Add(GetKeyValueLine("GetAllTaxRatesResponse", ""));
            lines.Add(GetEmptyLine());

            // allTaxRates must not be null; an empty array writes a count of 0 and no groups.
            int trgLen = allTaxRates.Length;

            // A second empty line is added here, so two blank lines separate the header from the
            // count.
            lines.Add(GetEmptyLine());
            lines.Add(GetKeyValueLine("AllTaxGroups", trgLen.ToString()));
            lines.Add(GetCommentLine());

            for (int i = 0; i < trgLen; i++)
            {
                lines.AddRange(FormatTaxRateGroup(allTaxRates[i], GetKeyValueLine("TaxRateGroup", (i + 1).ToString())));
                // Groups are separated by one empty line, with none after the last.
                if (i != trgLen - 1)
                {
                    lines.Add(GetEmptyLine());
                }
            }

            return lines;
        }

        /// <summary>
        /// Writes the title, validity start and id, then each tax category numbered from 1, with
        /// its rates nested and numbered from 1 inside it. TaxCategories and every TaxRates array
        /// must not be null. Empty lines separate categories but not rates.
        /// </summary>
        private static IEnumerable<string> FormatTaxRateGroup(TaxRateGroup taxRateGroup, string groupTitle)
        {
            var lines = new List<string>();

            lines.Add(groupTitle);
            lines.Add(GetKeyValueLine("ValidFrom", FormatDateTime(taxRateGroup.ValidFrom)));
            lines.Add(GetKeyValueLine("GroupId", taxRateGroup.GroupId.ToString()));

            int tLen = taxRateGroup.TaxCategories.Length;
            lines.Add(GetKeyValueLine("TaxCategories", tLen.ToString()));
            lines.Add(GetEmptyLine());

            for (int i = 0; i < tLen; i++)
            {
                var taxCategory = taxRateGroup.TaxCategories[i];
                lines.Add(GetKeyValueLine("TaxCategory", (i + 1).ToString()));
                lines.Add(GetKeyValueLine("TaxCategory.Id", taxCategory.CategoryId.ToString()));
                lines.Add(GetKeyValueLine("TaxCategory.Name", taxCategory.Name));
                lines.Add(GetKeyValueLine("TaxCategory.Type", taxCategory.CategoryType.ToString()));
                lines.Add(GetKeyValueLine("TaxCategory.OrderId", taxCategory.OrderId.ToString()));

                int tcLen = taxCategory.TaxRates.Length;
                lines.Add(GetKeyValueLine("TaxCategory.TaxRates", tcLen.ToString()));
                for (int j = 0; j < tcLen; j++)
                {
                    TaxRate taxRate = taxCategory.TaxRates[j];
                    lines.Add(GetKeyValueLine("TaxRate", (j + 1).ToString()));
                    lines.Add(GetKeyValueLine("TaxRate.Rate", FormatDecimal(taxRate.Rate)));
                    // The rate's Label is written under the key TaxRate.Name.
                    lines.Add(GetKeyValueLine("TaxRate.Name", taxRate.Label));
                }

                if (i != tLen - 1)
                {
                    lines.Add(GetEmptyLine());
                }
            }

            return lines;
        }

        private static string FormatDecimal(decimal value)
        {
            // Invariant culture keeps '.' as the decimal mark and adds no group separators, e.g.
            // 1234.50m gives "1234.50" on any machine; the decimal's scale is kept, so trailing
            // zeros stay.
            return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        private static string FormatBool(bool value)
        {
            // Gives "True" or "False".
            return value ? bool.TrueString : bool.FalseString;
        }

        private static string FormatDateTime(DateTime dateTime)
        {
            // 24-hour clock with seconds; fractions and any time-zone offset are dropped, and the
            // value is written without conversion.
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
