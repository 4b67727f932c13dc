/*
 * Builds an in-memory .xlsx workbook as a byte array, with one sheet, "Eksport prodaje", holding a
 * sales export. The first row is always the fixed header list. Each item then becomes one row with
 * a cell per public property of T, read through reflection. The header is not derived from T, so
 * the columns line up only when T's properties match that list in count and order. Every cell is
 * written as text.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Esir.Core.Utils
{
    public class ExcelUtils
    {
        /// <summary>
        /// The 15 header titles for the sales report, written in this order as the first row.
        /// </summary>
        static List<string> _SaleReportHedearList = new List<string>
        { "Datum", 
            "Oznaka kupca",
            "Broj računa",
            "PFR broj",
            "REF broj",
            "Način plaćanja",
            "Eksterna šifra",
            "Pozicija",
            "Eksterni kod",
            "Kod artikla",
            "Naziv artikla",
            "Količna",
            "Stopa pdv",
            "Cena artikla",
            "Vrednost"};

        public static Byte[] CreateExcel<T>(List<T> items)
        {
            using (var mStream = new MemoryStream())
            {
                // The document is created inside its own using block so it is disposed, and the
                // package written into the stream, before the bytes are read out below.
                using (var document = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Create(mStream, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
                {
                    WorkbookPart workbookPart = document.AddWorkbookPart();
                    workbookPart.Workbook = new DocumentFormat.OpenXml.Spreadsheet.Workbook();
                    WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                    worksheetPart.Worksheet = new Worksheet(new SheetData());
                    Sheets sheets = workbookPart.Workbook.AppendChild<Sheets>(new Sheets());
                    // GetIdOfPart gives the relationship id that ties this sheet entry to the
                    // worksheet part created above. SheetId 1 fits because this is the only sheet.
                    Sheet sheet = new Sheet
                    {
                        Id = workbookPart.GetIdOfPart(worksheetPart),
                        SheetId = 1,
                        Name = "Eksport prodaje"
                    };
                    sheets.Append(sheet);

                    var sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();
                    // Properties are fetched once, so every data row uses the same column order.
                    var propArray = typeof(T).GetProperties();

                    Row headerRow = new Row();

                    foreach (var param in _SaleReportHedearList)
                    {

                        headerRow.Append(new Cell
                        {
                            DataType = CellValues.String,
                            CellValue = new CellValue(param)
                        });

                    }
                    sheetData.AppendChild(headerRow);

                    foreach (var item in items)
                    {
                        Row row = new Row();
                        foreach (var prop in propArray)
                        {
                            var value = prop.GetValue(item);
                            var type = prop.GetType();
                            // Only a property of exactly decimal type takes this branch, so a
                            // nullable decimal falls through to ToString. "N2" gives two decimals
                            // with group separators in the current culture, for example 1234.5
                            // becomes "1,234.50" under en-US. The result is stored as text, not as
                            // a number.
                            if (prop.PropertyType == typeof(decimal))
                            {
                                row.Append(new Cell
                                {
                                    DataType = CellValues.String,
                                    CellValue = new CellValue(((decimal)value).ToString("N2"))
                                });
                            }
                            else
                            {
                                // Any other value is written as the text of ToString, so dates and
                                // enums appear in their default string form.
                                row.Append(new Cell
                                {
                                    DataType = CellValues.String,
                                    CellValue = new CellValue(value != null ? value.ToString() : null)
                                });
                            }

                        }
                        sheetData.AppendChild(row);
                    }

                    workbookPart.Workbook.Save();
                }
                mStream.Position = 0;
                return mStream.ToArray();
            }
        }
    }
}
