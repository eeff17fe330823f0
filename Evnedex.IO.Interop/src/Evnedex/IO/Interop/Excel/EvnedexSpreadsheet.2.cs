/*
 * Wraps an Open XML SpreadsheetDocument held in a MemoryStream and reads and writes typed cell
 * values in it. Open or Create sets the document. The workbook, styles, sheets and shared-string
 * parts are then found or added on first access and cached in fields, so later members all work on
 * the same parts. Create also builds a minimal stylesheet whose cell formats 1 and 2 carry the
 * currency and date number formats that SetCurrency and SetDate apply. GetCell finds or inserts a
 * cell in document order, the Get…Value methods turn stored text into .NET values, and Save writes
 * the parts and then closes the document.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Evnedex.Diagnostics;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Font = DocumentFormat.OpenXml.Spreadsheet.Font;

namespace Evnedex.IO.Interop.Excel
{
    public partial class EvnedexSpreadsheet
    {
        /// <summary>
        /// Set only by Open or Create; every lazy part property below reaches the package through
        /// it, so none of them may be used before one of those factories has run.
        /// </summary>
        private SpreadsheetDocument _Document;
        protected WorkbookPart _WorkbookPart = null;
        protected WorkbookStylesPart _WorkbookStylesPart = null;
        private Sheets _Sheets = null;
        protected SharedStringTablePart _SharedStringTablePart = null;

        protected SpreadsheetDocument Document
        {
            get { return _Document; }
            set { _Document = value; }
        }
        /// <summary>
        /// Returns the first existing workbook part. If there is none, it adds one with an empty
        /// Workbook and saves it at once, so Workbook, Sheets and the other parts always have a
        /// parent.
        /// </summary>
        protected WorkbookPart WorkbookPart
        {
            get
            {
                if (this._WorkbookPart == null)
                {
                    _WorkbookPart = Document.GetPartsOfType<WorkbookPart>().FirstOrDefault();
                    if (this._WorkbookPart == null)
                    {
                        _WorkbookPart = Document.AddWorkbookPart();
                        _WorkbookPart.Workbook = new Workbook();
                        _WorkbookPart.Workbook.Save();
                    }
                }
                return this._WorkbookPart;
            }
        }
        public Workbook Workbook
        {
            get { return WorkbookPart.Workbook; }
        }
        /// <summary>
        /// Reuses an existing styles part or adds one with an empty Stylesheet. The new stylesheet
        /// is not saved here; InitializeStyleSheet fills and saves it.
        /// </summary>
        protected WorkbookStylesPart WorkbookStylesPart
        {
            get
            {
                if (this._WorkbookStylesPart == null)
                {
                    _WorkbookStylesPart = WorkbookPart.GetPartsOfType<WorkbookStylesPart>().FirstOrDefault();
                    if (this._WorkbookStylesPart == null)
                    {
                        _WorkbookStylesPart = WorkbookPart.AddNewPart<WorkbookStylesPart>();
                        _WorkbookStylesPart.Stylesheet = new Stylesheet();
                    }
                }
                return this._WorkbookStylesPart;
            }
        }
        /// <summary>
        /// Indexes the id-th SharedStringItem by walking the table in order, so the cost grows with
        /// the id. It goes through WorkbookPart.SharedStringTablePart directly rather than the lazy
        /// property below, so no part is added here. An id at or past the item count makes
        /// ElementAt throw ArgumentOutOfRangeException.
        /// </summary>
        public SharedStringItem GetSharedStringItemById(int id)
        {
            return
                WorkbookPart.SharedStringTablePart.SharedStringTable.Elements<SharedStringItem>().ElementAt(id);
        }
        public Stylesheet Stylesheet
        {
            get { return WorkbookStylesPart.Stylesheet; }
        }
        /// <summary>
        /// If the workbook has no Sheets element, one is created and the workbook saved before the
        /// reference is cached.
        /// </summary>
        protected Sheets Sheets
        {
            get
            {
                if (this._Sheets == null)
                {
                    this._Sheets = Workbook.Sheets;

                    if (this._Sheets == null)
                    {
                        Workbook.Sheets = new Sheets();
                        Workbook.Save();
                        _Sheets = Workbook.Sheets;
                    }
                }
                return this._Sheets;
            }
        }
        /// <summary>
        /// Finds the shared-string part or adds one with an empty table; SetValue(Cell, string)
        /// gets its string indexes from this part.
        /// </summary>
        protected SharedStringTablePart SharedStringTablePart
        {
            get
            {
                if (this._SharedStringTablePart == null)
                {
                    _SharedStringTablePart = WorkbookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
                    if (_SharedStringTablePart == null)
                    {
                        _SharedStringTablePart = WorkbookPart.AddNewPart<SharedStringTablePart>();
                        _SharedStringTablePart.SharedStringTable = new SharedStringTable();
                    }
                }
                return this._SharedStringTablePart;
            }
        }
        protected SharedStringTable SharedStringTable
        {
            get
            {
                return SharedStringTablePart.SharedStringTable;
            }
        }

        /// <summary>
        /// Custom number-format ids, placed above the range of built-in format ids, that
        /// InitializeStyleSheet links to format codes and that the cell formats refer to.
        /// </summary>
        const uint _NumberFormatCurrency = 1001;
        protected uint NumberFormatCurrency
        {
            get
            {
                return _NumberFormatCurrency;
            }
        }
        const uint _NumberFormatDate = 1002;
        protected uint NumberFormatDate
        {
            get
            {
                return _NumberFormatDate;
            }
        }
        /// <summary>
        /// Positions in the CellFormats list built by InitializeStyleSheet. They must stay equal to
        /// the order of the entries there: 1 is the currency format and 2 the date format.
        /// </summary>
        const uint _StyleCurrency = 1;
        protected uint StyleCurrency
        {
            get
            {
                return _StyleCurrency;
            }
        }
        const uint _StyleDate = 2;
        protected uint StyleDate
        {
            get
            {
                return _StyleDate;
            }
        }

        /// <summary>
        /// Wraps an existing package without touching its stylesheet, so StyleCurrency and
        /// StyleDate then point at whatever cell formats that file already has at indexes 1 and 2.
        /// </summary>
        public static EvnedexSpreadsheet Open(MemoryStream stream, bool editable = true)
        {
            EvnedexSpreadsheet result = new EvnedexSpreadsheet();
            result.Document = SpreadsheetDocument.Open(stream, editable);

            return result;
        }

        /// <summary>
        /// Builds a new package in the stream and gives it the fixed stylesheet, so cells written
        /// through this instance can use style indexes 1 and 2 at once.
        /// </summary>
        public static EvnedexSpreadsheet Create(MemoryStream stream, SpreadsheetDocumentType type)
        {
            EvnedexSpreadsheet result = new EvnedexSpreadsheet();
            result.Document = SpreadsheetDocument.Create(stream, type);

            result.InitializeStyleSheet();

            return result;
        }

        /// <summary>
        /// Sums the letters of a reference as base-26 digits, read from the right and skipping
        /// digits. The -1 start makes the result zero-based. Example: "B12" gives -1 + 2 = 1, and
        /// "AA3" gives -1 + 1 + 26 = 26. A reference with no letters returns -1, and a null or
        /// empty one returns null.
        /// </summary>
        private static Int32? GetColumnIndex(string cellRef)
        {
            if (string.IsNullOrEmpty(cellRef)) return null;

            cellRef = cellRef.ToUpper();
            int columnIndex = -1;
            int factor = 1;

            foreach (char cref in cellRef.ToCharArray().Reverse())
            {
                if (char.IsLetter(cref))
                {
                    columnIndex += factor * (cref - 'A' + 1);
                    factor *= 26;
                }
            }
            return columnIndex;
        }
        /// <summary>
        /// Reverse of GetColumnIndex for zero-based columns. The last letter is column % 26, and
        /// the prefix is built recursively from floor(column / 26) - 1. Example: 27 gives letter 1
        /// ('B'), then the prefix from 0 is "A", so the result is "AB". 0 gives "A" and 25 gives
        /// "Z".
        /// </summary>
        public static string GetColumnChars(int column)
        {
            string columnChars = string.Empty;

            int columnLetter = column % 26;

            if (column >= 26)
            {
                column = (Int32)((Math.Floor(column / 26d)) - 1);
                columnChars = GetColumnChars(column);
            }

            columnChars = columnChars + Convert.ToChar(Convert.ToInt32('A') + columnLetter);

            return columnChars;
        }

        /// <summary>
        /// Saves each worksheet and then the workbook before closing. Closing flushes the package
        /// into the stream that was passed to Open or Create, so the stream content is complete
        /// only after this call.
        /// </summary>
        public void Save()
        {
            foreach (var wsp in WorkbookPart.WorksheetParts)
            {
                wsp.Worksheet.Save();
            }

            Workbook.Save();

            Document.Close();
        }

        /// <summary>
        /// Replaces the stylesheet's collections with fixed minimal ones and sets each Count
        /// attribute from the number of children actually added, so the counts always match the
        /// lists.
        /// </summary>
        protected void InitializeStyleSheet()
        {
            Stylesheet.Fonts =
                new DocumentFormat.OpenXml.Spreadsheet.Fonts(new Font());
            Stylesheet.Fonts.Count =
                DocumentFormat.OpenXml.UInt32Value.FromUInt32(
                    (uint)Stylesheet.Fonts.ChildElements.Count);

            // Links the two custom ids to their format codes; the currency code shows thousands
            // separators and two decimals.
            Stylesheet.NumberingFormats = new DocumentFormat.OpenXml.Spreadsheet.NumberingFormats(
                new DocumentFormat.OpenXml.Spreadsheet.NumberingFormat()
                {
                    NumberFormatId = NumberFormatCurrency,
                    FormatCode = "#,##0.00"
                },
                new DocumentFormat.OpenXml.Spreadsheet.NumberingFormat()
                {
                    NumberFormatId = NumberFormatDate,
                    FormatCode = "dd-MM-YYYY"
                });
            Stylesheet.NumberingFormats.Count = DocumentFormat.OpenXml.UInt32Value.FromUInt32((uint)Stylesheet.NumberingFormats.ChildElements.Count);
            //Fills
            Stylesheet.Fills = new DocumentFormat.OpenXml.Spreadsheet.Fills(
                new DocumentFormat.OpenXml.Spreadsheet.Fill(
                    new DocumentFormat.OpenXml.Spreadsheet.PatternFill()
                    {
                        PatternType = PatternValues.None
                    }), // Index 0 - default
                new DocumentFormat.OpenXml.Spreadsheet.Fill(
                    new DocumentFormat.OpenXml.Spreadsheet.PatternFill()
                    {
                        PatternType = PatternValues.Gray125
                    })); // Index 1 - default

            Stylesheet.Fills.Count = DocumentFormat.OpenXml.UInt32Value.FromUInt32((uint)Stylesheet.Fills.ChildElements.Count);

            //Borders
            Stylesheet.Borders = new DocumentFormat.OpenXml.Spreadsheet.Borders(
                new DocumentFormat.OpenXml.Spreadsheet.Border());    // Index 0 - default
            Stylesheet.Borders.Count = DocumentFormat.OpenXml.UInt32Value.FromUInt32((uint)Stylesheet.Borders.ChildElements.Count);

            //Cell style formats
            Stylesheet.CellStyleFormats = new DocumentFormat.OpenXml.Spreadsheet.CellStyleFormats(
                new DocumentFormat.OpenXml.Spreadsheet.CellFormat());    // Index 0 - default

            Stylesheet.CellStyleFormats.Count = DocumentFormat.OpenXml.UInt32Value.FromUInt32((uint)Stylesheet.CellStyleFormats.ChildElements.Count);

            //Cell formats
            Stylesheet.CellFormats = new DocumentFormat.OpenXml.Spreadsheet.CellFormats(
                new DocumentFormat.OpenXml.Spreadsheet.CellFormat(), // Index 0 - default
                new DocumentFormat.OpenXml.Spreadsheet.CellFormat()
                {
                    NumberFormatId = NumberFormatCurrency,
                    ApplyNumberFormat = true,
                }, // Index 1 - Valuta
                new DocumentFormat.OpenXml.Spreadsheet.CellFormat()
                {
                    NumberFormatId = NumberFormatDate,
                    ApplyNumberFormat = true,
                });// Index 2 - Datum

            // These positions are what StyleCurrency and StyleDate point to. Inserting an entry
            // before index 2 shifts them and would make both constants point at the wrong format.
            Stylesheet.CellFormats.Count = DocumentFormat.OpenXml.UInt32Value.FromUInt32((uint)Stylesheet.CellFormats.ChildElements.Count);
            Stylesheet.Save();
        }

        /// <summary>
        /// Looks for an existing item by a linear scan and returns its index, so equal strings
        /// share one entry. Otherwise it appends the text, saves the table and returns the old
        /// count as the new index. Example: with items "x" and "y", "y" returns 1 and "z" is
        /// appended and returns 2.
        /// </summary>
        private int InsertSharedStringItem(string text, SharedStringTablePart shareStringPart)
        {
            if (shareStringPart.SharedStringTable == null)
            {
                shareStringPart.SharedStringTable = new SharedStringTable();
            }

            int i = 0;

            // Iterate through all the items in the SharedStringTable. If the text already exists, return its index.
            foreach (SharedStringItem item in shareStringPart.SharedStringTable.Elements<SharedStringItem>())
            {
                // Compares against InnerText, so a rich-text item whose runs join to the same text
                // also counts as a match.
                if (item.InnerText == text)
                {
                    return i;
                }

                i++;
            }

            // The text does not exist in the part. Create the SharedStringItem and return its index.
            shareStringPart.SharedStringTable.AppendChild(new SharedStringItem(new Text(text)));
            shareStringPart.SharedStringTable.Save();

            return i;
        }

        protected Worksheet GetWorksheetByName(string name)
        {
            return GetWorksheetPartByName(name).Worksheet;
        }
        /// <summary>
        /// Returns the first SheetData child of the named sheet's worksheet; GetCell adds rows to
        /// this element.
        /// </summary>
        public SheetData GetSheetData(string sheetName)
        {
            return GetWorksheetByName(sheetName).GetFirstChild<SheetData>();
        }

        /// <summary>
        /// Returns the raw stored text with no lookup. For a shared-string cell that text is the
        /// table index, not the string.
        /// </summary>
        public string GetValue(Cell cell)
        {
            Log.AppendLine("GetValue", LogCategory.EXECUTION, LogLevel.NORMAL, true);

            if (cell.CellValue == null)
                return string.Empty;

            string value = cell.CellValue.Text;

            Log.AppendLine(string.Format("Value: {0}", value), LogCategory.EXECUTION, LogLevel.NORMAL, true);

            return value;
        }

        /// <summary>
        /// Resolves shared-string cells through the table and returns the raw text for every other
        /// data type. Any non-null CellValue is read, so an empty cell still returns an empty
        /// string, not null.
        /// </summary>
        public string GetStringValue(Cell cell)
        {
            Log.AppendLine(string.Format("GetStringValue: {0}", cell.CellReference), LogCategory.EXECUTION, LogLevel.NORMAL, true);

            if (cell.CellValue == null)
                return string.Empty;

            string value = "";
            if (cell.DataType != null)
            {
                if (cell.DataType == DocumentFormat.OpenXml.Spreadsheet.CellValues.SharedString)
                {
                    int id = -1;
                    // If the cell text is not an integer, value stays empty and no lookup happens.
                    if (Int32.TryParse(cell.InnerText, out id))
                    {
                        Log.AppendLine("SharedString id=" + id.ToString(), LogCategory.EXECUTION, LogLevel.NORMAL, true);
                        SharedStringItem item = GetSharedStringItemById(id);
                        // Tries the item's first Text child first. If it has none, as with a
                        // rich-text item made of runs, it falls back to the joined InnerText and
                        // then to the raw XML.
                        if (item.Text != null)
                        {
                            value = item.Text.Text;
                        }
                        else if (item.InnerText != null)
                        {
                            value = item.InnerText;
                        }
                        else if (item.InnerXml != null)
                        {
                            value = item.InnerXml;
                        }
                    }
                }
                else
                {
                    value = GetValue(cell);
                }
            }
            else
            {
                value = GetValue(cell);
            }

            Log.AppendLine(string.Format("Value: {0}", value), LogCategory.EXECUTION, LogLevel.NORMAL, true);

            return value;
        }

        /// <summary>
        /// A missing value gives DateTime.MinValue. A cell with no data type, or with type Number,
        /// is read as an OLE Automation day count. Any other type throws an exception that names
        /// the cell reference.
        /// </summary>
        public DateTime GetDateTimeValue(Cell cell)
        {
            Log.AppendLine(string.Format("GetDateTimeValue: {0}", cell.CellReference), LogCategory.EXECUTION, LogLevel.NORMAL, true);

            if (cell.CellValue == null)
                return DateTime.MinValue;

            if (cell.DataType != null && cell.DataType != CellValues.Number)
                throw new Exception(string.Format("Type van cel {0} is niet numeriek", cell.CellReference));

            // Parsed with the invariant culture so '.' is the decimal separator; the fractional
            // part is the time of day, so .5 gives noon.
            DateTime value = DateTime.FromOADate(Convert.ToDouble(cell.CellValue.Text, CultureInfo.InvariantCulture));

            Log.AppendLine(string.Format("Value: {0}", value), LogCategory.EXECUTION, LogLevel.NORMAL, true);

            return value;
        }
        /// <summary>
        /// Follows the same null and type rules as GetDateTimeValue but gives 0 for a missing
        /// value.
        /// </summary>
        public Int32 GetInt32Value(Cell cell)
        {
            Log.AppendLine(string.Format("GetInt32Value: {0}", cell.CellReference), LogCategory.EXECUTION, LogLevel.NORMAL, true);

            if (cell.CellValue == null)
                return 0;

            if (cell.DataType != null && cell.DataType != CellValues.Number)
                throw new Exception(string.Format("Type van cel {0} is niet numeriek", cell.CellReference));

            // Parsed with the current culture, and the text must be a whole number: a stored "2.5"
            // makes Convert.ToInt32 throw FormatException.
            Int32 value = Convert.ToInt32(cell.CellValue.Text);

            Log.AppendLine(string.Format("Value: {0}", value), LogCategory.EXECUTION, LogLevel.NORMAL, true);

            return value;
        }
        public Double GetDoubleValue(Cell cell)
        {
            Log.AppendLine(string.Format("GetDoubleValue: {0}", cell.CellReference), LogCategory.EXECUTION, LogLevel.NORMAL, true);

            if (cell.CellValue == null)
                return 0.0;

            if (cell.DataType != null && cell.DataType != CellValues.Number)
                throw new Exception(string.Format("Type van cel {0} is niet numeriek", cell.CellReference));

            // Uses the invariant culture to match the '.' separator written by SetValue(Cell,
            // Double).
            Double value = Convert.ToDouble(cell.CellValue.Text, CultureInfo.InvariantCulture);

            Log.AppendLine(string.Format("Value: {0}", value), LogCategory.EXECUTION, LogLevel.NORMAL, true);

            return value;
        }

        /// <summary>
        /// Sets only the style index and leaves the value and type unchanged. Index 1 has the
        /// currency format only in stylesheets built by InitializeStyleSheet.
        /// </summary>
        public void SetCurrency(Cell cell)
        {
            cell.StyleIndex = StyleCurrency;
        }
        public void SetDate(Cell cell)
        {
            cell.StyleIndex = StyleDate;
        }

        /// <summary>
        /// Every string goes through the shared-string table, and the cell stores the returned
        /// index with type SharedString.
        /// </summary>
        public void SetValue(Cell cell, string value)
        {
            Log.AppendLine("SetValue string", LogCategory.EXECUTION, LogLevel.NORMAL, true);
            Log.AppendLine(string.Format("Value: {0}", value), LogCategory.EXECUTION, LogLevel.NORMAL, true);

            // Equal strings reuse the index of an existing item, so writing the same text to many
            // cells adds only one item.
            int stringIndex = InsertSharedStringItem(value, SharedStringTablePart);
            cell.CellValue = new CellValue(stringIndex.ToString());
            cell.DataType = CellValues.SharedString;
        }
        /// <summary>
        /// Dates on or before the cutoff become an empty shared string. Later dates are stored as a
        /// number with the date style, so the cell both holds the value and shows it as a date.
        /// </summary>
        public void SetValue(Cell cell, DateTime value)
        {
            Log.AppendLine("SetValue Datetime", LogCategory.EXECUTION, LogLevel.NORMAL, true);
            Log.AppendLine(string.Format("Value: {0}", value), LogCategory.EXECUTION, LogLevel.NORMAL, true);

            // The cutoff literal is parsed with the nl-NL culture, so the result does not depend
            // on the machine's culture; DateTime.MinValue always falls on the empty-string branch.
            if (value <= Convert.ToDateTime("01-01-1900", CultureInfo.CreateSpecificCulture("nl-NL")))
            {
                SetValue(cell, "");
            }
            else
            {
                // ToOADate writes whole days plus a fraction for the time, formatted with '.' so
                // that GetDateTimeValue can parse it back.
                cell.CellValue = new CellValue(value.ToOADate().ToString(CultureInfo.InvariantCulture));
                cell.DataType = CellValues.Number;
                this.SetDate(cell);
            }
        }
        /// <summary>
        /// Writes the number inline as type Number without changing the style index.
        /// </summary>
        public void SetValue(Cell cell, Int32 value)
        {
            Log.AppendLine("SetValue Int32", LogCategory.EXECUTION, LogLevel.NORMAL, true);
            Log.AppendLine(string.Format("Value: {0}", value), LogCategory.EXECUTION, LogLevel.NORMAL, true);

            cell.CellValue = new CellValue(value.ToString());
            cell.DataType = CellValues.Number;
        }
        public void SetValue(Cell cell, Double value)
        {
            Log.AppendLine("SetValue Double", LogCategory.EXECUTION, LogLevel.NORMAL, true);
            Log.AppendLine(string.Format("Value: {0}", value), LogCategory.EXECUTION, LogLevel.NORMAL, true);

            // Invariant formatting keeps '.' as the decimal separator whatever the current
            // culture, and GetDoubleValue depends on that when it reads the value back.
            cell.CellValue = new CellValue(value.ToString(CultureInfo.InvariantCulture));
            cell.DataType = CellValues.Number;
        }

        /// <summary>
        /// Always returns a cell: it finds or creates the row and then the cell, so calling it only
        /// to read a value still adds empty elements to the sheet. columnName is joined to rowIndex
        /// unchanged, so "B" and 5 give the reference "B5".
        /// </summary>
        public Cell GetCell(string sheetName, string columnName, uint rowIndex)
        {
            Log.AppendLine(string.Format("->GetCell-Sheet: {0} Cell: {1}{2}", sheetName, columnName, rowIndex), LogCategory.EXECUTION, LogLevel.NORMAL, true);

            SheetData sheetData = GetSheetData(sheetName);

            string cellReference = columnName + rowIndex;

            // If the worksheet does not contain a row with the specified row index, insert one.
            Row row;
            // A missing row goes before the first row with a higher index, so rows stay in
            // ascending order; with none higher it is appended at the end of the sheet data.
            if (sheetData.Elements<Row>().Where(r => r.RowIndex == rowIndex).ToList().Count != 0)
            {
                // Reuses the first row with this index if several exist.
                row = sheetData.Elements<Row>().Where(r => r.RowIndex == rowIndex).First();
            }
            else
            {
                row = new Row() { RowIndex = rowIndex };
                sheetData.InsertBefore(row, sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex > rowIndex));
            }

            // If there is not a cell with the specified column name, insert one.
            Cell insertedCell = null;
            // Existing cells are matched by exact string equality with the built reference, so the
            // letter case of columnName must match the case stored in the file.
            if (row.Elements<Cell>().Where(c => c.CellReference.Value == cellReference).Count() > 0)
            {
                insertedCell = row.Elements<Cell>().Where(c => c.CellReference.Value == cellReference).First();
            }
            else
            {
                // Cells must be in sequential order according to CellReference. Determine where to insert the new cell.
                Cell refCell = null;
                // The new cell goes before the first cell whose zero-based column is greater.
                // Example: in a row holding A5 and C5, B5 (column 1) skips A (0) and goes before C
                // (2). If no cell is greater, refCell stays null and the cell goes at the end of
                // the row.
                foreach (Cell cell in row.Elements<Cell>())
                {
                    Int32? colRefCell = GetColumnIndex(cell.CellReference.Value);
                    Int32? colCell = GetColumnIndex(cellReference);
                    if (colRefCell > colCell && colRefCell != null && colCell != null)
                    {
                        refCell = cell;
                        break;
                    }
                }

                Cell newCell = new Cell() { CellReference = cellReference };
                insertedCell = newCell;
                row.InsertBefore(newCell, refCell);
            }

            Log.AppendLine("<-GetCell", LogCategory.EXECUTION, LogLevel.NORMAL, true);

            return insertedCell;
        }
    }
}
