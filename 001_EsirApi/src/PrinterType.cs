namespace Esir.Api;

/// <summary>
/// PosPrinter prints through the printing service; Standard prints a PDF on a local printer.
/// </summary>
public enum PrinterType
{
    PosPrinter = 0,
    Standard = 1
}
