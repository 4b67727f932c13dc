/*
 * Maps a nullable PrinterType to a localized label, empty when null.
 */
using System;
using Esir.Api;


#nullable enable

namespace Esir.Api
{
    public class PrinterTypeEnumWrapper
    {
        public PrinterType? PrinterType { get; set; }

        public PrinterTypeEnumWrapper(PrinterType? printerType)
        {
            PrinterType = printerType;
        }

        /// <summary>
        /// Members are written as Esir.Api.PrinterType because the PrinterType property hides the
        /// enum's name inside this class.
        /// </summary>
        public string PrinterTypeText => PrinterType switch
        {
            null => string.Empty,
            Esir.Api.PrinterType.PosPrinter => "POS štampač",
            Esir.Api.PrinterType.Standard => "Standardni",
            _ => throw new NotSupportedException(),
        };
    }
}
