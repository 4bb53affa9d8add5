// Stand-in for SpreadsheetLight's SLDocument, which NuGet does not serve here: only the members
// that ChannelPointRecorder calls, each doing its work on a ClosedXML workbook.
using System;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;

namespace SpreadsheetLight
{
    public class SLDocument : IDisposable
    {
        public const string DefaultFirstSheetName = "Sheet1";

        private XLWorkbook book;
        private IXLWorksheet sheet;

        public SLDocument()
        {
            book = new XLWorkbook();
            sheet = book.Worksheets.Add(DefaultFirstSheetName);
        }

        /// <summary>
        /// Loads the workbook with its first sheet selected; a file that is not a workbook throws.
        /// </summary>
        public SLDocument(string fileName)
        {
            book = new XLWorkbook(fileName);
            sheet = book.Worksheet(1);
        }

        public bool RenameWorksheet(string sheetName, string newSheetName)
        {
            if (book.TryGetWorksheet(sheetName, out IXLWorksheet ws) == false) { return false; }
            ws.Name = newSheetName;
            return true;
        }

        public bool AddWorksheet(string sheetName)
        {
            if (book.Worksheets.Contains(sheetName)) { return false; }
            book.Worksheets.Add(sheetName);
            return true;
        }

        /// <summary>
        /// The selected sheet is the one that the cell calls read and write.
        /// </summary>
        public bool SelectWorksheet(string sheetName)
        {
            if (book.TryGetWorksheet(sheetName, out IXLWorksheet ws) == false) { return false; }
            sheet = ws;
            return true;
        }

        public List<string> GetSheetNames()
        {
            return book.Worksheets.Select(ws => ws.Name).ToList();
        }

        /// <summary>
        /// An empty cell gives "".
        /// </summary>
        public string GetCellValueAsString(int rowIndex, int columnIndex)
        {
            return sheet.Cell(rowIndex, columnIndex).GetString();
        }

        public void SetCellValue(int rowIndex, int columnIndex, string data)
        {
            sheet.Cell(rowIndex, columnIndex).Value = data;
        }

        public void SetCellValue(int rowIndex, int columnIndex, int data)
        {
            sheet.Cell(rowIndex, columnIndex).Value = data;
        }

        public void SetCellValue(int rowIndex, int columnIndex, DateTime data, string formatCode)
        {
            IXLCell cell = sheet.Cell(rowIndex, columnIndex);
            cell.Value = data;
            cell.Style.NumberFormat.Format = formatCode;
        }

        public void SetCellStyle(int rowIndex, int columnIndex, SLStyle style)
        {
            sheet.Cell(rowIndex, columnIndex).Style.NumberFormat.Format = style.FormatCode;
        }

        public void SaveAs(string fileName)
        {
            book.SaveAs(fileName);
        }

        public void Dispose()
        {
            book.Dispose();
        }
    }
}
