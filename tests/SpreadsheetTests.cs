/*
 * Writes workbooks with EvnedexSpreadsheet into memory, reopens them and reads cells back both as
 * raw type and text and through the typed getters. A second workbook, built straight with the Open
 * XML SDK and keeping its text in the shared string table, checks reading a file that another
 * program made. Other tests check that saving an opened workbook keeps its sheets, how early dates
 * and unknown sheets are handled, and the column letter sequence.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Evnedex.IO.Interop.Excel;
using Xunit;

namespace Evnedex.Tests
{
    public class SpreadsheetTests
    {
        /// <summary>
        /// The saved bytes are copied into a new stream positioned at 0, so reading does not depend
        /// on the state of the stream the writer held.
        /// </summary>
        private static MemoryStream Write(Action<EvnedexSpreadsheet> fill)
        {
            var stream = new MemoryStream();
            var spreadsheet = EvnedexSpreadsheet.Create(stream, SpreadsheetDocumentType.Workbook);
            fill(spreadsheet);
            spreadsheet.Save();
            return new MemoryStream(stream.ToArray());
        }

        private static Cell CellAt(EvnedexSpreadsheet spreadsheet, string sheet, string reference)
        {
            // Single throws when the reference is missing or occurs twice, so each use also checks
            // that GetCell made exactly one cell.
            return spreadsheet.GetSheetData(sheet).Descendants<Cell>().Single(c => c.CellReference == reference);
        }

        [Fact]
        public void WrittenValuesReadBackRawAndTyped()
        {
            var date = new DateTime(2024, 2, 29);
            var stream = Write(s =>
            {
                // Text is stored as an inline string ("inlineStr"); XML special characters and
                // quotes must come back unchanged.
                s.SetValue(s.GetCell("Blad1", "A", 1), "a < b & \"c\"");
                s.SetValue(s.GetCell("Blad1", "B", 1), 42);
                s.SetValue(s.GetCell("Blad1", "C", 1), 1234.5);
                s.SetValue(s.GetCell("Blad1", "D", 1), date);
                var money = s.GetCell("Blad1", "E", 1);
                s.SetValue(money, 9.99);
                s.SetCurrency(money);
                // A two-letter column and a row gap: Blad1 then has rows 1 and 3.
                s.SetValue(s.GetCell("Blad1", "AB", 3), "ver");
                s.SetValue(s.GetCell("Blad2", "A", 1), 7);
            });

            using (var s = EvnedexSpreadsheet.Open(stream))
            {
                RawCell text = s.ReadRawCell("Blad1", "A", 1);
                Assert.Equal("inlineStr", text.Type);
                Assert.Equal("a < b & \"c\"", text.Text);
                Assert.Equal("42", s.ReadRawCell("Blad1", "B", 1).Text);
                Assert.Equal("ver", s.ReadRawCell("Blad1", "AB", 3).Text);
                // A cell that was never written reads as null text rather than throwing.
                Assert.Null(s.ReadRawCell("Blad1", "Z", 9).Text);
                // Rows 1 and 3 give a count of 2, so the count is of rows present, not the highest
                // row index.
                Assert.Equal(2, s.ReadRowCount("Blad1"));
                Assert.Equal("7", s.ReadRawCell("Blad2", "A", 1).Text);

                Assert.Equal("a < b & \"c\"", s.GetStringValue(CellAt(s, "Blad1", "A1")));
                Assert.Equal(42, s.GetInt32Value(CellAt(s, "Blad1", "B1")));
                Assert.Equal(1234.5, s.GetDoubleValue(CellAt(s, "Blad1", "C1")));
                Assert.Equal(date, s.GetDateTimeValue(CellAt(s, "Blad1", "D1")));
                // The currency cell reads back as its plain number text.
                Assert.Equal("9.99", s.GetStringValue(CellAt(s, "Blad1", "E1")));
                Assert.Equal(7, s.GetInt32Value(CellAt(s, "Blad2", "A1")));
                // The date cell is expected to have style 2 and the currency cell style 1.
                Assert.Equal(2u, CellAt(s, "Blad1", "D1").StyleIndex.Value);
                Assert.Equal(1u, CellAt(s, "Blad1", "E1").StyleIndex.Value);
            }
        }

        /// <summary>A workbook as another program writes it, its text in the shared string table.</summary>
        private static MemoryStream SharedStringWorkbook()
        {
            var stream = new MemoryStream();
            using (var document = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
            {
                var workbook = document.AddWorkbookPart();
                workbook.Workbook = new Workbook();
                // Index 0 is plain text, and index 1 is rich text in two runs, which reads back
                // joined as "rijke tekst". Cell A1 holds "1", so it points at index 1.
                workbook.AddNewPart<SharedStringTablePart>().SharedStringTable = new SharedStringTable(
                    new SharedStringItem(new Text("eerste")),
                    new SharedStringItem(new Run(new Text("rijke ")), new Run(new Text("tekst"))));
                var worksheet = workbook.AddNewPart<WorksheetPart>();
                worksheet.Worksheet = new Worksheet(new SheetData(new Row(
                    new Cell { CellReference = "A1", DataType = CellValues.SharedString, CellValue = new CellValue("1") }) { RowIndex = 1 }));
                workbook.Workbook.AppendChild(new Sheets(new Sheet { Name = "Data", SheetId = 1, Id = workbook.GetIdOfPart(worksheet) }));
            }
            return new MemoryStream(stream.ToArray());
        }

        [Fact]
        public void SharedStringsAreResolved()
        {
            using (var s = EvnedexSpreadsheet.Open(SharedStringWorkbook()))
            {
                RawCell raw = s.ReadRawCell("Data", "A", 1);
                Assert.Equal("s", raw.Type);
                Assert.Equal("1", raw.Text);
                Assert.Equal("eerste", s.GetSharedStringById(0));
                Assert.Equal("rijke tekst", s.GetSharedStringById(1));
                // Index 2 is past the last of the two items and is expected to give "", not an
                // exception.
                Assert.Equal("", s.GetSharedStringById(2));

                Cell cell = CellAt(s, "Data", "A1");
                Assert.Equal("rijke tekst", s.GetStringValue(cell));
                // A shared-string cell is expected to throw when read as an int or a date.
                Assert.ThrowsAny<Exception>(() => s.GetInt32Value(cell));
                Assert.ThrowsAny<Exception>(() => s.GetDateTimeValue(cell));
            }
        }

        [Fact]
        public void WritingAnOpenedWorkbookKeepsItsSheets()
        {
            var stream = new MemoryStream();
            // A MemoryStream built on a byte array cannot grow, so the bytes are copied into a
            // resizable stream that Save can write a larger workbook to.
            SharedStringWorkbook().CopyTo(stream);
            using (var s = EvnedexSpreadsheet.Open(stream))
            {
                s.SetValue(s.GetCell("Nieuw", "A", 1), 6);
                s.Save();
            }
            // The workbook is reopened from the same stream and a sheet that already exists is
            // changed, to check that saving twice keeps both sheets.
            using (var s = EvnedexSpreadsheet.Open(stream))
            {
                Assert.Equal("1", s.ReadRawCell("Data", "A", 1).Text);
                Assert.Equal("6", s.ReadRawCell("Nieuw", "A", 1).Text);
                s.SetValue(s.GetCell("Data", "B", 1), 5);
                s.Save();
            }
            // Read with the plain SDK to check that sheet order is kept and no extra worksheet
            // part was added: two sheets, two parts.
            using (var document = SpreadsheetDocument.Open(new MemoryStream(stream.ToArray()), false))
            {
                var workbook = document.WorkbookPart;
                Assert.Equal(new[] { "Data", "Nieuw" }, workbook.Workbook.Sheets.Elements<Sheet>().Select(sheet => sheet.Name.Value));
                Assert.Equal(2, workbook.WorksheetParts.Count());
            }
            using (var s = EvnedexSpreadsheet.Open(new MemoryStream(stream.ToArray())))
                Assert.Equal("5", s.ReadRawCell("Data", "B", 1).Text);
        }

        [Fact]
        public void UnknownSheetThrows()
        {
            using (var s = EvnedexSpreadsheet.Open(SharedStringWorkbook()))
            {
                Assert.Throws<ArgumentException>(() => s.ReadRowCount("Blad9"));
                Assert.Throws<ArgumentException>(() => s.GetSheetData("Blad9"));
            }
        }

        [Fact]
        public void DateOnOrBefore1900LeavesCellEmpty()
        {
            var stream = Write(s =>
            {
                // A date on or before 1900-01-01 is expected to leave the cell empty and write no
                // row, so Blad1 counts one row.
                s.SetValue(s.GetCell("Blad1", "A", 1), new DateTime(1900, 1, 1));
                s.SetValue(s.GetCell("Blad1", "A", 2), new DateTime(1900, 1, 2));
            });
            using (var s = EvnedexSpreadsheet.Open(stream))
            {
                Assert.Null(s.ReadRawCell("Blad1", "A", 1).Text);
                // The expected 3 equals what DateTime.ToOADate gives for 1900-01-02.
                Assert.Equal("3", s.ReadRawCell("Blad1", "A", 2).Text);
                Assert.Equal(1, s.ReadRowCount("Blad1"));
            }
        }

        [Fact]
        public void ColumnChars()
        {
            // Zero-based index to letters, with no zero digit: 0 gives A, 25 gives Z, 26 gives AA.
            Assert.Equal("A", EvnedexSpreadsheet.GetColumnChars(0));
            Assert.Equal("Z", EvnedexSpreadsheet.GetColumnChars(25));
            Assert.Equal("AA", EvnedexSpreadsheet.GetColumnChars(26));
            Assert.Equal("AB", EvnedexSpreadsheet.GetColumnChars(27));
            // 702 = 26 + 26 × 26 is the first index past the last two-letter column (ZZ), so it
            // gives AAA.
            Assert.Equal("AAA", EvnedexSpreadsheet.GetColumnChars(702));
        }
    }
}
