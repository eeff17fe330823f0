/*
 * A small command-line driver with two modes: writing a workbook of typed cells and reading it
 * back, or rendering an XML file to PDF through a stylesheet and a numbered layout. Main returns 0
 * on success, 2 on wrong arguments, and 1 after any exception is passed to Exceptions.Handle. Xlsx
 * saves to a memory stream, writes the file, then reopens that file's bytes to print each cell's
 * raw and typed value.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using Evnedex.Diagnostics;
using Evnedex.IO.Interop.Excel;
using Evnedex.IO.Interop.PDF;

namespace Evnedex.Example
{
   /// <summary>
   /// xlsx OUT.xlsx VALUE... writes the values into column A of a new workbook and prints them as
   /// read back; pdf STYLESHEET.xsl DATA.xml LAYOUT OUT.pdf writes the rendered PDF.
   /// </summary>
   public static class Program
   {
      public static int Main(string[] args)
      {
         Log.Writers.Add(Console.Out);
         try
         {
            // xlsx with no values still writes an empty workbook; a non-numeric pdf layout makes
            // int.Parse throw, giving exit code 1.
            if (args.Length >= 2 && args[0] == "xlsx")
               Xlsx(args[1], args.Skip(2).ToArray());
            else if (args.Length == 5 && args[0] == "pdf")
               File.WriteAllBytes(args[4], new EvnedexXMLtoPDF().XMLtoPDF(args[1], File.ReadAllText(args[2]), int.Parse(args[3])));
            else
            {
               Console.Error.WriteLine("usage: xlsx OUT.xlsx VALUE... | pdf STYLESHEET.xsl DATA.xml LAYOUT OUT.pdf");
               return 2;
            }
            return 0;
         }
         catch (Exception x)
         {
            Exceptions.Handle(x);
            return 1;
         }
      }

      private static void Xlsx(string path, string[] values)
      {
         var stream = new MemoryStream();
         var spreadsheet = EvnedexSpreadsheet.Create(stream, SpreadsheetDocumentType.Workbook);
         for (int i = 0; i < values.Length; i++)
         {
            Cell cell = spreadsheet.GetCell("Blad1", "A", (uint)i + 1);
            int whole;
            double number;
            DateTime date;
            // The order decides the type: "42" becomes an int, "4.5" or "1E3" a double, dd-MM-yyyy
            // text a date, and anything else a string.
            if (int.TryParse(values[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out whole))
               spreadsheet.SetValue(cell, whole);
            else if (double.TryParse(values[i], NumberStyles.Float, CultureInfo.InvariantCulture, out number))
               spreadsheet.SetValue(cell, number);
            else if (DateTime.TryParseExact(values[i], "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
               spreadsheet.SetValue(cell, date);
            else
               spreadsheet.SetValue(cell, values[i]);
         }
         spreadsheet.Save();
         File.WriteAllBytes(path, stream.ToArray());

         using (var read = EvnedexSpreadsheet.Open(new MemoryStream(File.ReadAllBytes(path)), false))
         {
            foreach (Cell cell in read.GetSheetData("Blad1").Descendants<Cell>())
            {
               // Substring(1) drops the one-letter column, so "A12" gives row 12.
               RawCell raw = read.ReadRawCell("Blad1", "A", uint.Parse(cell.CellReference.Value.Substring(1)));
               object typed;
               // A cell type marks a string, style index 2 a date, "." or "E" a double, and the
               // rest are read as int.
               if (raw.Type != null)
                  typed = read.GetStringValue(cell);
               else if (cell.StyleIndex != null && cell.StyleIndex.Value == 2)
                  typed = read.GetDateTimeValue(cell).ToString("dd-MM-yyyy");
               else if (raw.Text.Contains(".") || raw.Text.Contains("E"))
                  typed = read.GetDoubleValue(cell).ToString(CultureInfo.InvariantCulture);
               else
                  typed = read.GetInt32Value(cell);
               Console.WriteLine("{0}: raw type={1} text={2} | typed {3}", raw.Ref, raw.Type ?? "(none)", raw.Text, typed);
            }
         }
      }
   }
}
