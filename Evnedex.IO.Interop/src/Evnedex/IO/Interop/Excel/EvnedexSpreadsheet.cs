/*
 * Wraps an Open XML spreadsheet package with two separate paths. Writes go through GetCell, which
 * hands out a placeholder cell handle tied to a slot in a sheet→row→column buffer. SetValue,
 * SetDate and SetCurrency then fill that slot, and Save turns the buffer into worksheet XML and
 * closes the package. Reads stream each worksheet's XML once into a per-sheet dictionary of raw
 * cells plus a row count, and stream the shared string table once into a list. Workbook, styles
 * and shared-string parts are found or created lazily; Create also installs a stylesheet whose
 * cellXfs positions 1 and 2 match the currency and date style indexes, while Open does not.
 */
#region Imports
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Evnedex.Diagnostics;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using OxCell = DocumentFormat.OpenXml.Spreadsheet.Cell;
using Tuple = System.Tuple;
#endregion

namespace Evnedex.IO.Interop.Excel
{
  public class EvnedexSpreadsheet : IDisposable
  {
    #region Fields

    /// <summary>
    /// SetValue(DateTime) writes an empty cell for any date at or before this value, so the
    /// earliest date that reaches the sheet is strictly later than it.
    /// </summary>
    private static readonly DateTime MinExcelDate = new DateTime(1900, 1, 1);

    /// <summary>
    /// The owned package, set by Open or Create; Save and Dispose both dispose it and set it to
    /// null, so Dispose after Save does nothing.
    /// </summary>
    private SpreadsheetDocument   _Document;
    /// <summary>
    /// These part fields are filled lazily by the matching properties below and then reused;
    /// InitializeStyleSheet sets the styles field directly.
    /// </summary>
    private WorkbookPart          _WorkbookPart;
    private WorkbookStylesPart    _WorkbookStylesPart;
    private SharedStringTablePart _SharedStringTablePart;
    /// <summary>
    /// Texts of the shared string table in index order, filled once by GetSharedStringById; null
    /// means not loaded yet. It is separate from the text→index cache used when inserting strings.
    /// </summary>
    private List<string>          _sharedStrings;

    // ---------------------------------------------------------------
    // Write path: cellen worden in deze buffer opgespaard ipv direct
    // naar het worksheet geschreven. Bij Save() wordt er pas
    // geserialiseerd naar XML.
    //
    // Struktuur: sheetName -> rijNummer (gesorteerd) -> kolomRef -> CellEntry
    // ---------------------------------------------------------------
    /// <summary>
    /// Interne buffer-eenheid per cel tijdens het schrijven.
    /// </summary>
    private sealed class CellEntry
    {
      /// <summary>Ruwe tekstwaarde vóór type-codering. NULL als de cel leeg is.</summary>
      public           string RawValue;

      /// <summary>Optionele Excel-type indicator, bijv. "inlineStr". Kan NULL zijn.</summary>
      public           string DataType;

      /// <summary>Optionele stijl-index. NULL = geen style-attribuut schrijven.</summary>
      public           uint?  StyleIndex;

      /// <summary>OpenXml element dat deze buffer-entry representeert.</summary>
      public readonly  OxCell Handle = new OxCell ();

      public CellEntry () { }
    }

    /// <summary>Geregistreerde bladen: (relatie-id, bladnaam, sheetId).</summary>
    private List<Tuple<string, string, uint>> _sheets = new List<Tuple<string, string, uint>> ();

    // kolomRef -> CellEntry (interne buffer-entry).
    private Dictionary<string, SortedDictionary<uint, Dictionary<string, CellEntry>>> _cellBuffer
        = new Dictionary<string, SortedDictionary<uint, Dictionary<string, CellEntry>>> ();

    /// <summary>
    /// Omgekeerde opzoeking: OXCell → (sheetName, rijNummer, kolomRef).
    /// Zorgt voor O(1) SetValue/SetDate calls zonder de buffer te doorlopen.
    /// </summary>
    private Dictionary<OxCell, Tuple<string, uint, string>> _cellPositions = new Dictionary<OxCell, Tuple<string, uint, string>> ();

    // ---------------------------------------------------------------
    // Read path
    // ---------------------------------------------------------------

    /// <summary>
    /// Cache van gedecodeerde worksheet rijen: sheetName -> cellRef -> RawCell.
    /// Alleen gevuld bij leesoperaties.
    /// </summary>
    private Dictionary<string, Dictionary<string, RawCell>> _worksheetCache = new Dictionary<string, Dictionary<string, RawCell>> ();

    /// <summary>Cache met het aantal rijen per worksheet.</summary>
    private Dictionary<string, int> _worksheetRowCounts = new Dictionary<string, int> ();
    #endregion

    #region Ctor
    /// <summary>
    /// Leaves Document null; Open and Create set it through an object initializer.
    /// </summary>
    public EvnedexSpreadsheet() { }
    #endregion

    #region Cross-cutting protected members

    protected SpreadsheetDocument Document
    {
      get { return _Document; }
      set { _Document = value; }
    }

    protected WorkbookPart WorkbookPart
    {
      get
      {
        // The first existing workbook part wins; if the package has none, one is added.
        if (_WorkbookPart == null)
        {
          _WorkbookPart = Document.GetPartsOfType<WorkbookPart>().FirstOrDefault();
          if (_WorkbookPart == null)
          {
            // _WorkbookPart is assigned before FeedWorkbookXml runs because that method reads this
            // property again; with the order swapped the getter would recurse without end. _sheets
            // is still empty here, since every path that registers a sheet reads this property
            // first, so the fed workbook.xml has an empty sheets list.
            _WorkbookPart = Document.AddWorkbookPart();
            FeedWorkbookXml();
          }
        }
        return _WorkbookPart;
      }
    }

    public Workbook Workbook
    {
      get { return WorkbookPart.Workbook; }
    }

    protected WorkbookStylesPart WorkbookStylesPart
    {
      get
      {
        // Same find-or-add pattern as WorkbookPart; a newly added part gets an empty Stylesheet
        // with no cellXfs, so style indexes 1 and 2 mean currency and date only after
        // InitializeStyleSheet.
        if (_WorkbookStylesPart == null)
        {
          _WorkbookStylesPart = WorkbookPart.GetPartsOfType<WorkbookStylesPart>().FirstOrDefault();
          if (_WorkbookStylesPart == null)
          {
            _WorkbookStylesPart = WorkbookPart.AddNewPart<WorkbookStylesPart>();
            _WorkbookStylesPart.Stylesheet = new Stylesheet();
          }
        }
        return _WorkbookStylesPart;
      }
    }

    public SharedStringItem GetSharedStringItemById(int id)
    {
      // Walks the shared string table DOM and takes the item at position id, without caching, so
      // each call scans from the start; GetStringValue uses this one for cells of type "s".
      return WorkbookPart.SharedStringTablePart.SharedStringTable.Elements<SharedStringItem>().ElementAt(id);
    }

    /// <summary>
    /// Geeft de tekst van een shared string op index terug. De tabel wordt één keer
    /// streaming ingelezen en daarna uit het geheugen beantwoord.
    /// </summary>
    public string GetSharedStringById(int id)
    {
      // The table is streamed only on the first call; later calls, including out-of-range ones,
      // are answered from the list.
      if (_sharedStrings == null)
      {
        _sharedStrings = new List<string>();
        SharedStringTablePart part = WorkbookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
        if (part != null)
        {
          using (Stream stream = part.GetStream())
          using (XmlReader reader = XmlReader.Create(stream))
          {
            // inItem and inText track whether the reader is inside an si item and inside one of
            // its t elements; all t texts of one item are appended, so a rich-text item with
            // several runs yields their joined text.
            bool inItem = false;
            bool inText = false;
            var  sbText = new StringBuilder();

            while (reader.Read())
            {
              switch (reader.NodeType)
              {
                case XmlNodeType.Element:
                  if (reader.LocalName == "si")
                  {
                    inItem = true;
                    sbText.Clear();
                  }
                  else if (inItem && reader.LocalName == "t")
                  {
                    inText = true;
                  }
                  break;
                case XmlNodeType.Text:
                // SignificantWhitespace is treated as text so leading or trailing spaces kept by
                // xml:space="preserve" are not lost.
                case XmlNodeType.SignificantWhitespace:
                  if (inItem && inText)
                    sbText.Append(reader.Value);
                  break;
                case XmlNodeType.EndElement:
                  if (reader.LocalName == "t")
                  {
                    inText = false;
                  }
                  else if (reader.LocalName == "si")
                  {
                    // Each closing si adds exactly one entry, so a list position equals the shared
                    // string index used by cells of type "s"; an si without any t adds an empty
                    // string and keeps that alignment.
                    _sharedStrings.Add(sbText.ToString());
                    inItem = false;
                  }
                  break;
              }
            }
          }
        }
      }

      // Negative or too large ids, and a package without a shared string part, all give an empty
      // string instead of an exception.
      if (id < 0 || id >= _sharedStrings.Count)
        return string.Empty;
      return _sharedStrings[id];
    }

    public Stylesheet Stylesheet
    {
      get { return WorkbookStylesPart.Stylesheet; }
    }

    protected SharedStringTablePart SharedStringTablePart
    {
      get
      {
        if (_SharedStringTablePart == null)
        {
          // Find-or-add like the other part getters; a new part starts with an empty
          // SharedStringTable.
          _SharedStringTablePart = WorkbookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
          if (_SharedStringTablePart == null)
          {
            _SharedStringTablePart = WorkbookPart.AddNewPart<SharedStringTablePart>();
            _SharedStringTablePart.SharedStringTable = new SharedStringTable();
          }
        }
        return _SharedStringTablePart;
      }
    }

    protected SharedStringTable SharedStringTable
    {
      get { return SharedStringTablePart.SharedStringTable; }
    }

    /// <summary>
    /// Custom number format ids in SpreadsheetML start at 164; 164 and 165 are the ids
    /// InitializeStyleSheet declares for the currency and date formats.
    /// </summary>
    protected uint NumberFormatCurrency { get { return 164u; } }

    protected uint NumberFormatDate     { get { return 165u; } }

    /// <summary>
    /// These are positions in cellXfs, not numFmt ids: in the stylesheet InitializeStyleSheet
    /// writes, position 0 is the default xf, 1 uses format 164 and 2 uses format 165.
    /// </summary>
    protected uint StyleCurrency        { get { return 1u; } }

    protected uint StyleDate            { get { return 2u; } }
    #endregion

    #region Open / Create
    /// <summary>Opent een bestaand xlsx bestand vanuit een stream.</summary>
    public static EvnedexSpreadsheet Open(MemoryStream stream, bool editable = true)
    {
      // No stylesheet is installed here, so StyleCurrency and StyleDate point at whatever cellXfs
      // entries the opened file already has.
      return new EvnedexSpreadsheet { Document = SpreadsheetDocument.Open(stream, editable) };
    }

    /// <summary>Maakt een nieuw xlsx bestand aan in de stream.</summary>
    public static EvnedexSpreadsheet Create(MemoryStream stream, SpreadsheetDocumentType type)
    {
      // InitializeStyleSheet runs right after creation; its first WorkbookPart access adds the
      // workbook part with an empty sheet list.
      EvnedexSpreadsheet result = new EvnedexSpreadsheet { Document = SpreadsheetDocument.Create(stream, type) };
      result.InitializeStyleSheet();
      return result;
    }
    #endregion Open / Create

    #region Destructor (IDisposable)
    /// <summary>
    /// Disposes the document.
    /// </summary>
    public void Dispose()
    {
      // Calling it twice, or after Save, does nothing because the field is already null.
      if (_Document != null)
      {
        _Document.Dispose();
        _Document = null;
      }
    }
    #endregion

    #region Column name helpers

    private static int? GetColumnIndex(string cellRef)
    {
      // Null or empty references give null; BuildWorksheetXml then sorts such a key as column 0.
      if (string.IsNullOrEmpty(cellRef))
        return null;

      // Letters are upper-cased, so "ab" and "AB" give the same index; digits are skipped, so a
      // full reference like "AB12" works.
      cellRef = cellRef.ToUpper();
      int index  = -1;
      int factor = 1;

      // Reading right to left, each letter adds its 1-based value ('A' is 65, minus 64 gives 1)
      // times a power of 26, and the start value -1 makes the result 0-based. Example "AB12": B
      // gives -1 + 2 = 1, then A adds 1 × 26, giving 27.
      foreach (char c in cellRef.Reverse())
      {
        if (char.IsLetter(c))
        {
          index += factor * (c - 64);
          factor *= 26;
        }
      }
      // Text without any letter returns -1, because the start value is never changed.
      return index;
    }

    /// <summary>
    /// Converteer een kolomnummer (0-based) naar een Excel kolomnaam (bijv. 0 → "A", 26 → "AA").
    /// </summary>
    /// <returns>>Excel kolomnaam</returns>
    public static String GetColumnChars(Int32 column)
    {
      String columnChars = String.Empty;
      // Bijective base 26: the last letter comes from column % 26 and the prefix from the
      // recursive call on column / 26 - 1. Example 27: rest 1 gives "B", 27 / 26 - 1 = 0 gives
      // "A", so "AB"; 26 gives "AA" and 25 gives "Z".
      Int32 rest         = (column % 26);

      if (column >= 26)
      {
        column      = (Int32)Math.Floor((Double)column / 26) - 1;
        columnChars = EvnedexSpreadsheet.GetColumnChars(column);
      }

      columnChars += System.Convert.ToChar(System.Convert.ToInt32('A') + rest);
      return columnChars;
    }

    #endregion

    #region RAII
    /// <summary>
    /// Initialiseert de StyleSheet van dit document.
    /// </summary>
    protected void InitializeStyleSheet()
    {
      // Always adds a new styles part and stores it directly, bypassing the lookup in the lazy
      // getter; Create calls it on a fresh package, where no styles part exists yet.
      _WorkbookStylesPart = WorkbookPart.AddNewPart<WorkbookStylesPart>();

      // numFmtId=164: Valuta  #,##0.00   (cellXfs index 1 = StyleCurrency)
      // numFmtId=165: Datum   dd-MM-yyyy (cellXfs index 2 = StyleDate)
      using (MemoryStream initStream = new MemoryStream(Encoding.UTF8.GetBytes(
        @"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?>" +
        @"<styleSheet xmlns=""http://schemas.openxmlformats.org/spreadsheetml/2006/main"">" +
        @"<numFmts count=""2""><numFmt numFmtId=""164"" formatCode=""#,##0.00""/><numFmt numFmtId=""165"" formatCode=""dd-MM-yyyy""/></numFmts>" +
        @"<fonts count=""1""><font/></fonts>" +
        @"<fills count=""2""><fill><patternFill patternType=""none""/></fill><fill><patternFill patternType=""gray125""/></fill></fills>" +
        @"<borders count=""1""><border/></borders>" +
        @"<cellStyleXfs count=""1""><xf/></cellStyleXfs>" +
        @"<cellXfs count=""3""><xf/><xf numFmtId=""164"" applyNumberFormat=""1""/><xf numFmtId=""165"" applyNumberFormat=""1""/></cellXfs>" +
        @"</styleSheet>")))
      {
        // The two fills at positions 0 and 1 are the reserved none and gray125 fills of
        // SpreadsheetML; the cellXfs order must stay in step with StyleCurrency and StyleDate.
        _WorkbookStylesPart.FeedData(initStream);
      }
    }

    #endregion
    #region Helpers           
    /// <summary>Genereert workbook.xml vanuit de _sheets buffer via directe byte[] serialisatie.</summary>
    private void FeedWorkbookXml()
    {
      // Rebuilds the whole workbook.xml from _sheets on each call, so it lists the sheets
      // registered in this instance, an opened workbook's own ones included; names are escaped,
      // while sheet ids and relationship ids are written as they are.
      var sb = new System.Text.StringBuilder();
      sb.Append(@"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?>");
      sb.Append(@"<workbook xmlns=""http://schemas.openxmlformats.org/spreadsheetml/2006/main""");
      sb.Append(@" xmlns:r=""http://schemas.openxmlformats.org/officeDocument/2006/relationships"">");
      sb.Append("<sheets>");
      foreach (var s in _sheets)
        sb.AppendFormat("<sheet name=\"{0}\" sheetId=\"{1}\" r:id=\"{2}\"/>", XmlEscape(s.Item2), s.Item3, s.Item1);
      sb.Append("</sheets>");
      sb.Append("</workbook>");

      // FeedData replaces the part's content with these UTF-8 bytes; it goes through the
      // WorkbookPart property, whose field is already set even during its own creation.
      using (var mem = new MemoryStream(Encoding.UTF8.GetBytes(sb.ToString())))
        WorkbookPart.FeedData(mem);
    }
    #endregion

    #region Write methods

    /// <summary>
    /// Sluit het spreadsheet af: serialiseert de cel-buffer naar de worksheets en sluit het document.
    /// </summary>
    public void Save()
    {
      // Only sheets that GetCell was called for in this instance are written, so the other sheets
      // of an opened workbook keep their content; each written part's content is replaced
      // completely by XML built from the buffer, so a sheet with no buffered values gets an empty
      // sheetData.
      foreach (Tuple<string, string, uint> sheet in _sheets)
      {
        string        sheetName = sheet.Item2;
        if (!_cellBuffer.ContainsKey(sheetName)) continue;
        WorksheetPart wsp       = WorkbookPart.GetPartById(sheet.Item1) as WorksheetPart;
        using (var mem = new MemoryStream(Encoding.UTF8.GetBytes(BuildWorksheetXml(sheetName))))
          wsp.FeedData(mem);
      }
      // Disposing the package writes it into the stream given to Open or Create and closes it;
      // afterwards the instance has no document and Dispose does nothing.
      Document.Dispose();
      _Document = null;
    }

    /// <summary>Genereert worksheet XML vanuit de SortedDictionary buffer.</summary>
    private string BuildWorksheetXml(string sheetName)
    {
      var sb = new System.Text.StringBuilder();
      sb.Append(@"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?>");
      sb.Append(@"<worksheet xmlns=""http://schemas.openxmlformats.org/spreadsheetml/2006/main"">");
      sb.Append("<sheetData>");

      SortedDictionary<uint, Dictionary<string, CellEntry>> rows;
      // A sheet without a buffer entry still gets a well-formed worksheet with empty sheetData.
      if (_cellBuffer.TryGetValue(sheetName, out rows))
      {
        foreach (KeyValuePair<uint, Dictionary<string, CellEntry>> rowKv in rows) // sorted by row index
        {
          uint rowIndex = rowKv.Key;
          var cells = rowKv.Value;

          // skip rows that contain no actual values
          bool hasContent = false;
          // A row is written only if at least one entry has a value; entries from GetCell that
          // never got a value, or were cleared with null, produce no row element.
          foreach (var c in cells.Values)
            if (c.RawValue != null) { hasContent = true; break; }
          if (!hasContent)
            continue;

          // start row element
          sb.AppendFormat(@"<row r=""{0}"">", rowIndex);
          // order columns by computed column index
          var sortedCols = cells.OrderBy(kv => GetColumnIndex(kv.Key) ?? 0);
          // Columns are ordered by their computed index because the dictionary gives no order;
          // keys are full references, so "AA5" and "B5" give 26 and 1, and B5 is written first.
          foreach (var kvCell in sortedCols)
          {
            var col  = kvCell.Key;
            var cell = kvCell.Value;
            // Empty entries are also skipped inside a row that is written.
            if (cell.RawValue == null) continue;

            sb.Append("<c r=\"");
            sb.Append(XmlEscape(col));
            sb.Append("\"");
            // A null StyleIndex writes no s attribute, so the cell falls back to xf 0.
            if (cell.StyleIndex.HasValue)
            {
              sb.AppendFormat(" s=\"{0}\"", cell.StyleIndex.Value);
            }
            if (cell.DataType != null)
            {
              sb.Append(" t=\"");
              sb.Append(cell.DataType);
              sb.Append("\"");
            }
            sb.Append(">");

            // Strings from SetValue(string) are written inline inside is/t, not through the shared
            // string table; every other entry, dates and numbers included, is written as a plain v
            // element.
            if (cell.DataType == "inlineStr")
            {
              sb.Append("<is><t>");
              sb.Append(XmlEscape(cell.RawValue));
              sb.Append("</t></is>");
            }
            else
            {
              sb.Append("<v>");
              sb.Append(XmlEscape(cell.RawValue));
              sb.Append("</v>");
            }
            sb.Append("</c>");
          }
          sb.Append("</row>");
        }
      }

      sb.Append("</sheetData>");
      sb.Append("</worksheet>");
      return sb.ToString();
    }

    /// <summary>Escapes XML special characters in cell values.</summary>
    private static string XmlEscape(string value)
    {
      // The ampersand is replaced first; done later, it would also turn the entities from the
      // other replacements into "&amp;lt;" and the like. The value must not be null, since Replace
      // is called on it.
      return value
        .Replace("&", "&amp;")
        .Replace("<", "&lt;")
        .Replace(">", "&gt;")
        .Replace("\"", "&quot;");
    }
    #endregion

    #region Write cell APIs

    /// <summary>
    /// Text→index map for InsertSharedStringItem, built once from the existing table and kept apart
    /// from _sharedStrings.
    /// </summary>
    private Dictionary<string, int> _sharedStringCache;

    /// <summary>Bouwt eenmalig een opzoektabel tekst -> index van de bestaande shared strings.</summary>
    private Dictionary<string, int> GetSharedStringCache(SharedStringTablePart part)
    {
      // Items are indexed in document order by their InnerText; for repeated texts the later index
      // overwrites the earlier one.
      if (_sharedStringCache == null)
      {
        _sharedStringCache = new Dictionary<string, int>();
        int index = 0;
        foreach (SharedStringItem item in part.SharedStringTable.Elements<SharedStringItem>())
          _sharedStringCache[item.InnerText] = index++;
      }
      return _sharedStringCache;
    }

    private int InsertSharedStringItem(string text, SharedStringTablePart shareStringPart)
    {
      // Create the table lazily so freshly-created documents can insert strings
      if (shareStringPart.SharedStringTable == null) shareStringPart.SharedStringTable = new SharedStringTable();

      Dictionary<string, int> cache = GetSharedStringCache(shareStringPart);

      int cached;
      // An existing text returns its index without touching the table, so the same text is stored
      // once.
      if (cache.TryGetValue(text, out cached)) return cached;

      // The new index is the cache size at this point; with three cached texts the appended item
      // gets index 3.
      int index = cache.Count;

      shareStringPart.SharedStringTable.AppendChild(new SharedStringItem(new Text(text)));
      // The table is saved after each append, so its XML is written again for every new string.
      shareStringPart.SharedStringTable.Save();

      cache[text] = index;
      return index;
    }

    /// <summary>Registreert de bladen uit workbook.xml in de _sheets buffer.</summary>
    private void ReadWorkbookXml()
    {
      using (Stream s = WorkbookPart.GetStream())
      using (XmlReader reader = XmlReader.Create(s))
      {
        while (reader.Read())
        {
          if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "sheet")
            _sheets.Add(Tuple.Create(reader.GetAttribute("id", "http://schemas.openxmlformats.org/officeDocument/2006/relationships"),
                                     reader.GetAttribute("name"), uint.Parse(reader.GetAttribute("sheetId"))));
        }
      }
    }

    /// <summary>
    /// Zoekt een blad op naam. Als het niet bestaat, wordt een ArgumentException gegooid.
    /// </summary>
    protected WorksheetPart GetWorksheetPartByName(string name)
    {
      // Kijk eerst in de interne cache (sheets die al in deze sessie
      // geregistreerd zijn via GetOrCreateWorksheetPartByName).
      Tuple<string, string, uint> cached = _sheets.FirstOrDefault(s => s.Item2 == name);
      // Sheets registered in this instance are answered from _sheets without reading workbook.xml.
      if (cached != null)
        return WorkbookPart.GetPartById(cached.Item1) as WorksheetPart;

      // Nog niet gevonden: zoek in de bestaande part relaties.
      string id = FindSheetRelIdByName(name);
      // Unknown names throw ArgumentException, which ParseWorksheet and GetSheetData pass on to
      // their callers.
      if (id == null)
        throw new ArgumentException($"Sheet '{name}' niet gevonden in het spreadsheet");

      // The as cast gives null when the relationship points at a part that is not a worksheet.
      return WorkbookPart.GetPartById(id) as WorksheetPart;
    }

    /// <summary>
    /// Zoekt de relatie-id van een blad op naam door workbook.xml streaming te lezen.
    /// </summary>
    private string FindSheetRelIdByName(string name)
    {
      Log.AppendLine (string.Format ("FindSheetRelIdByName: {0}", name), LogCategory.Info, LogLevel.Info, true);
      // Streams workbook.xml instead of loading the DOM; the first sheet element whose name
      // matches exactly, with case, wins.
      using (Stream s = WorkbookPart.GetStream())
      using (XmlReader reader = XmlReader.Create(s))
      {
        while (reader.Read())
        {
          if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "sheet")
          {
            // name attribute is in the sheets element
            string attrName = reader.GetAttribute("name");
            // The relationship id sits in the r:id attribute, so it is read with the relationships
            // namespace rather than by local name alone.
            string attrId   = reader.GetAttribute("id", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
            Log.AppendLine(string.Format("FindSheetRelIdByName: found sheet name={0} id={1}", attrName, attrId), LogCategory.Info, LogLevel.Info, true);
            if (attrName == name)
              return attrId;
          }
        }
      }
      // Sheet werd niet gevonden
      Log.AppendLine(string.Format("FindSheetRelIdByName: sheet not found: {0}", name), LogCategory.Info, LogLevel.Info, true);
      return null;
    }

    /// <summary>
    /// Zoekt een blad op naam. Als het niet bestaat, maakt het een nieuw
    /// WorksheetPart aan. Resultaat wordt direct gememoriseerd.
    /// </summary>
    private WorksheetPart GetOrCreateWorksheetPartByName(string name)
    {
      // The sheets an opened workbook already has are registered first, so an existing name reuses
      // its part and FeedWorkbookXml keeps listing them.
      if (_sheets.Count == 0)
        ReadWorkbookXml();
      // Lookup is by exact name, so only the first call for a name creates a part, and later
      // GetCell calls for that sheet reuse it.
      Tuple<string, string, uint> cached = _sheets.FirstOrDefault(s => s.Item2 == name);
      if (cached != null)
        return WorkbookPart.GetPartById(cached.Item1) as WorksheetPart;

      WorksheetPart wsp = WorkbookPart.AddNewPart<WorksheetPart>();
      string        id  = WorkbookPart.GetIdOfPart(wsp);
      // The new sheetId is one above the largest registered id, starting at 1; registered ids 1
      // and 3 give 4.
      uint          sid = _sheets.Count == 0 ? 1u : _sheets.Max(s => s.Item3) + 1u;

      _sheets.Add(Tuple.Create(id, name, sid));
      // workbook.xml is rewritten for every new sheet, so the sheet is listed right away; the
      // worksheet part itself gets content only in Save.
      FeedWorkbookXml();            // werk workbook.xml bij met het nieuwe blad
      return wsp;
      // Noot: Worksheet wordt pas gesynthetiseerd in BuildWorksheetXml() bij Save()
    }

    /// <summary>Haalt een blad op bij naam. Zie GetWorksheetPartByName.</summary>
    protected Worksheet GetWorksheetByName(string name)
    {
      return GetWorksheetPartByName(name).Worksheet;
    }

    /// <summary>Geeft de rijen van het opgegeven blad terug.</summary>
    public SheetData GetSheetData(string sheetName)
    {
      // Goes through the Worksheet DOM rather than ParseWorksheet.
      Worksheet sheet = GetWorksheetByName(sheetName);
      return sheet.GetFirstChild<SheetData>();
    }

    /// <summary>Cel uitlezen – string interpretatie.</summary>
    public string GetStringValue(OxCell cell)
    {
      Log.AppendLine(string.Format("GetStringValue: {0}", cell.GetAttribute("r", "").Value), LogCategory.Info, LogLevel.Debug, true);
      // A cell without a value element reads as its inline string, as SetValue(string) writes
      // text, or else as an empty string.
      if (cell.CellValue == null)
        return cell.InlineString?.InnerText ?? string.Empty;

      string value = "";
      string type  = cell.DataType?.InnerText;

      if (!string.IsNullOrEmpty(type))
      {
        switch (type)
        {
          // Type "s" holds a shared string index; the text comes from the item's Text child if
          // present, otherwise from its InnerText, which joins rich-text runs.
          case "s":
            int id = -1;
            // A value that is not an integer leaves the result empty.
            if (Int32.TryParse(cell.InnerText, out id))
            {
              Log.AppendLine("SharedString id=" + id.ToString(), LogCategory.Info, LogLevel.Debug, true);
              SharedStringItem item = GetSharedStringItemById(id);
              if (item.Text != null)      value = item.Text.Text;
              else if (item.InnerText != null)  value = item.InnerText;
              else if (item.InnerXml != null)   value = item.InnerXml;
            }
            break;
          // Any other type returns the raw v text unchanged.
          default:
            value = GetValue(cell);
            break;
        }
      }
      else
      {
        value = GetValue(cell);
      }
      Log.AppendLine(string.Format("Value: {0}", value), LogCategory.Info, LogLevel.Debug, true);
      return value;
    }

    /// <summary>Cel uitlezen – DateTime interpretatie.</summary>
    public DateTime GetDateTimeValue(OxCell cell)
    {
      Log.AppendLine(string.Format("GetDateTimeValue: {0}", cell.GetAttribute("r", "").Value), LogCategory.Info, LogLevel.Debug, true);
      // An empty cell returns DateTime.MinValue rather than throwing.
      if (cell.CellValue == null)
        return DateTime.MinValue;

      string type = cell.DataType?.InnerText;
      // Only cells without a type or with type "n" are accepted; a shared string cell throws, even
      // if its text looks like a date.
      if (!string.IsNullOrEmpty(type) && type != "n")
        throw new Exception($"Type van cel {cell.GetAttribute("r", "").Value} is niet numeriek");

      // The number is an OLE Automation date: the whole part counts days and the fraction is the
      // time of day, so a fraction of .5 is noon. Invariant culture makes '.' the decimal
      // separator whatever the machine culture is.
      DateTime result = DateTime.FromOADate(Convert.ToDouble(cell.CellValue.Text, CultureInfo.InvariantCulture));
      Log.AppendLine(string.Format("Value: {0}", result), LogCategory.Info, LogLevel.Debug, true);
      return result;
    }

    /// <summary>Cel uitlezen – Int32 interpretatie.</summary>
    public int GetInt32Value(OxCell cell)
    {
      Log.AppendLine(string.Format("GetInt32Value: {0}", cell.GetAttribute("r", "").Value), LogCategory.Info, LogLevel.Debug, true);
      if (cell.CellValue == null)
        return 0;

      string type = cell.DataType?.InnerText;
      if (!string.IsNullOrEmpty(type) && type != "n")
        throw new Exception($"Type van cel {cell.GetAttribute("r", "").Value} is niet numeriek");

      // Text with a fraction, such as "3.5", throws a FormatException rather than being rounded.
      int result = Convert.ToInt32(cell.CellValue.Text);
      Log.AppendLine(string.Format("Value: {0}", result), LogCategory.Info, LogLevel.Debug, true);
      return result;
    }

    /// <summary>Cel uitlezen – Double interpretatie.</summary>
    public double GetDoubleValue(OxCell cell)
    {
      Log.AppendLine(string.Format("GetDoubleValue: {0}", cell.GetAttribute("r", "").Value), LogCategory.Info, LogLevel.Debug, true);
      if (cell.CellValue == null)
        return 0.0;

      string type = cell.DataType?.InnerText;
      if (!string.IsNullOrEmpty(type) && type != "n")
        throw new Exception($"Type van cel {cell.GetAttribute("r", "").Value} is niet numeriek");

      // Invariant culture, so "1234.5" reads as 1234.5 on a machine whose decimal separator is a
      // comma.
      double result = Convert.ToDouble(cell.CellValue.Text, CultureInfo.InvariantCulture);
      Log.AppendLine(string.Format("Value: {0}", result), LogCategory.Info, LogLevel.Debug, true);
      return result;
    }
    #endregion

    #region Set methods
    /// <summary>
    /// Kennisgeving aan het worksheet dat cell een valuta-stijl moet gebruiken bij Save().
    /// </summary>
    /// <param name="cell">de Cell</param>
    public void SetCurrency(OxCell cell)
    {
      Tuple<string, uint, string> pos;
      // Only handles returned by GetCell are found, and any other cell is ignored without error.
      // Whichever of SetCurrency, SetDate or SetValue(DateTime) runs last decides the style:
      // SetValue(date) followed by SetCurrency writes the date number with the currency format.
      if (_cellPositions.TryGetValue(cell, out pos))
        _cellBuffer[pos.Item1][pos.Item2][pos.Item3].StyleIndex = StyleCurrency;
    }

    /// <summary>
    /// Kennisgeving aan het worksheet dat cell een datum-stijl moet gebruiken bij Save().
    /// </summary>
    /// <param name="cell"></param>
    public void SetDate(OxCell cell)
    {
      Tuple<string, uint, string> pos;
      // Sets only the style and leaves the value alone, so a number written with SetValue(double)
      // is shown as a date.
      if (_cellPositions.TryGetValue(cell, out pos))
        _cellBuffer[pos.Item1][pos.Item2][pos.Item3].StyleIndex = StyleDate;
    }

    public void SetValue(OxCell cell, string value)
    {
      Log.AppendLine("SetValue string", LogCategory.Info, LogLevel.Debug, true);
      Log.AppendLine(string.Format("Value: {0}", value), LogCategory.Info, LogLevel.Debug, true);
      Tuple<string, uint, string> pos;
      // Cells not handed out by GetCell are dropped silently, like in the other Set methods.
      if (!_cellPositions.TryGetValue(cell, out pos)) return; // niet in buffer - ignoreer
      CellEntry entry = _cellBuffer[pos.Item1][pos.Item2][pos.Item3];
      // Null clears value and type but keeps any style, so BuildWorksheetXml skips the cell.
      if (value == null)
      {
        entry.RawValue = null;
        entry.DataType = null;
        return;
      }
      // set string value in the cell
      entry.RawValue = value;
      // Marks the text for the inline string branch in BuildWorksheetXml.
      entry.DataType = "inlineStr";
    }

    public void SetValue(OxCell cell, DateTime value)
    {
      Log.AppendLine("SetValue Datetime", LogCategory.Info, LogLevel.Debug, true);
      Log.AppendLine(string.Format("Value: {0}", value), LogCategory.Info, LogLevel.Debug, true);
      Tuple<string, uint, string> pos;
      if (!_cellPositions.TryGetValue(cell, out pos)) return;
      CellEntry entry = _cellBuffer[pos.Item1][pos.Item2][pos.Item3];
      // Dates at or before MinExcelDate are cleared instead of written, including the
      // DateTime.MinValue that GetDateTimeValue returns for an empty cell.
      if (value <= MinExcelDate)
      {
        entry.RawValue = null;
        entry.DataType = null;
        return;
      }
      // Stored as the OA date number in invariant culture, without a type, so it is written as a
      // number and the date style makes it readable.
      entry.RawValue   = value.ToOADate().ToString(CultureInfo.InvariantCulture);
      entry.DataType   = null;
      entry.StyleIndex = StyleDate;  // datumstijl overschrijft valuta-wijzigingen
    }

    /// <summary>
    /// Schrijf een Int32 waarde naar een cel.
    /// In de memory buffer → raw value string, serialisatie bij Save().
    /// </summary>
    /// <param name="cell"></param>
    /// <param name="value"></param>
    public void SetValue(OxCell cell, int value)
    {
      Log.AppendLine("SetValue Int32", LogCategory.Info, LogLevel.Debug, true);
      Log.AppendLine(string.Format("Value: {0}", value), LogCategory.Info, LogLevel.Debug, true);
      Tuple<string, uint, string> pos;
      if (!_cellPositions.TryGetValue(cell, out pos)) return;
      CellEntry entry = _cellBuffer[pos.Item1][pos.Item2][pos.Item3];
      // Clearing DataType makes a cell that held a string before be written as a number; the style
      // stays unchanged.
      entry.RawValue   = value.ToString();
      entry.DataType   = null;
    }

    /// <summary>
    /// Schrijf een Double waarde naar een cel.
    /// In de memory buffer → raw value string, serialisatie bij Save().
    /// </summary>
    /// <param name="cell"></param>
    /// <param name="value"></param>
    public void SetValue(OxCell cell, Double value)
    {
      Log.AppendLine("SetValue Double", LogCategory.Info, LogLevel.Debug, true);
      Log.AppendLine(string.Format("Value: {0}", value), LogCategory.Info, LogLevel.Debug, true);
      Tuple<string, uint, string> pos;
      if (!_cellPositions.TryGetValue(cell, out pos)) return;
      CellEntry entry = _cellBuffer[pos.Item1][pos.Item2][pos.Item3];
      // Invariant culture keeps '.' as the decimal separator in the XML.
      entry.RawValue   = value.ToString(CultureInfo.InvariantCulture);
      entry.DataType   = null;
    }
    #endregion // write methods

    #region Raw XML-based Read
    //
    // Eén enkelvoudige pass met XmlReader over de worksheet XML,
    // waarbij de payload van elke cel (ref + t + v) als plat RawCell-record
    // wordt bewaard, zonder een DOM op te bouwen.

    /// <summary>Parseert een worksheet en vult de RawCell cache.</summary>
    private Dictionary<string, RawCell> ParseWorksheet(string sheetName)
    {
      // Als de worksheet al eerder geparsed werd: geef de cache
      Dictionary<string, RawCell> cells;
      // Each sheet is parsed only once, and later calls return that first result; SetValue calls
      // do not change it, since writes go only to the write buffer.
      if (_worksheetCache.TryGetValue(sheetName, out cells))
        return cells;

      // Ordinal keys: lookups must use the reference exactly as stored in the file, for example
      // "B7".
      cells = new Dictionary<string, RawCell>(StringComparer.Ordinal);
      WorksheetPart wsp = GetWorksheetPartByName(sheetName);
      int rowCount = 0;

      using (Stream stream = wsp.GetStream())
      using (XmlReader reader = XmlReader.Create(stream))
      {
        string cellRef  = null;
        string cellType = null;
        var    sbValue  = new StringBuilder();
        bool   inCell   = false;
        bool   inV      = false;
        bool   inT      = false;

        while (reader.Read())
        {
          switch (reader.NodeType)
          {
            case XmlNodeType.Element:
              switch (reader.LocalName)
              {
                case "row":
                  // Only non-empty row elements count, so <row r="5"/> adds nothing; rows are
                  // counted, not their numbers, so rows 1 and 10 give 2.
                  if (!reader.IsEmptyElement) rowCount++;
                  break;
                case "c":
                  // new cell, reset state
                  cellRef = reader.GetAttribute("r");
                  cellType = reader.GetAttribute("t");
                  sbValue.Clear();
                  // A self-closing c produces no EndElement in XmlReader, so such a cell never
                  // reaches the dictionary, and inCell being false keeps stray text out.
                  inCell = !reader.IsEmptyElement;
                  inV    = false;
                  inT    = false;
                  break;
                case "v":
                  if (inCell) inV = true;
                  break;
                case "t":
                  if (inCell) inT = true;
                  break;
              }
              break;
            case XmlNodeType.Text:
            case XmlNodeType.SignificantWhitespace:
              // Text is gathered from v and from the t of an inline string; for type "s" the
              // stored value is the index, which callers resolve with GetSharedStringById.
              if (inCell && (inV || inT))
                sbValue.Append(reader.Value);
              break;
            case XmlNodeType.EndElement:
              switch (reader.LocalName)
              {
                case "v":
                  inV = false;
                  break;
                case "t":
                  inT = false;
                  break;
                case "c":
                  // Cells without an r attribute are dropped, an empty value is stored as null,
                  // and a repeated reference overwrites the earlier one.
                  if (cellRef != null)
                  {
                    cells[cellRef] = new RawCell(cellRef, cellType, sbValue.Length > 0 ? sbValue.ToString() : null);
                  }
                  inCell = false;
                  break;
              }
              break;
          }
        }
      }

      _worksheetCache[sheetName] = cells;
      // The row count is stored together with the cell map, so ReadRowCount and ReadRawCell share
      // one pass.
      _worksheetRowCounts[sheetName] = rowCount;
      return cells;
    }

    /// <summary>
    /// Leest één cel uit de gecachte worksheet, zonder DOM-opbouw.
    /// </summary>
    public RawCell ReadRawCell(string sheetName, string columnName, uint rowIndex)
    {
      // The key is columnName followed by the row, so "C" and 12 give "C12"; it must match the
      // stored reference exactly, with case.
      string key = columnName + rowIndex.ToString();
      Dictionary<string, RawCell> cells = ParseWorksheet(sheetName);

      RawCell result;
      // A missing cell returns a new RawCell with null type and value instead of null, so callers
      // need no null check.
      if (!cells.TryGetValue(key, out result))
        return new RawCell(key, null, null);

      return result;
    }

    /// <summary>
    /// Geeft het aantal (niet-lege) rijen van een worksheet terug.
    /// </summary>
    public int ReadRowCount(string sheetName)
    {
      // An unknown sheet name throws ArgumentException from GetWorksheetPartByName instead of
      // returning 0.
      ParseWorksheet(sheetName); // vult _worksheetRowCounts
      int count;
      if (!_worksheetRowCounts.TryGetValue(sheetName, out count))
        return 0;
      return count;
    }

    #endregion
    #region Write-related stuff
    //*****
    //   1. GetCell() → Cell-handle wordt opgeslagen in buffer
    //   2. SetValue(cell, value) → sla raw value op in buffer
    //   3. Save() → serialiseer gebufferde waarden naar worksheet XML
    //
    // SetCurrency()/SetDate() werken de StyleIndex in de buffer bij.
    //*****
    public OxCell GetCell(string sheetName, string columnName, uint rowIndex)
    {
      Log.AppendLine(string.Format ("->GetCell-Sheet: {0} Cell: {1}{2}", sheetName, columnName, rowIndex), LogCategory.Info, LogLevel.Debug, true);
      // Registers the sheet, and rewrites workbook.xml, only on the first call for this name.
      GetOrCreateWorksheetPartByName(sheetName);

      // Column names are used as given, so "c" and "C" give different entries, and both are
      // written.
      string key = columnName + rowIndex.ToString();

      // 1. Haal de rij-bucket op
      SortedDictionary<uint, Dictionary<string, CellEntry>> sheetRows;
      // Rows sit in a sorted dictionary, so Save writes them in ascending order, as SpreadsheetML
      // expects.
      if (!_cellBuffer.TryGetValue(sheetName, out sheetRows))
      {
        sheetRows = new SortedDictionary<uint, Dictionary<string, CellEntry>>();
        _cellBuffer[sheetName] = sheetRows;
      }

      Dictionary<string, CellEntry> colDict;
      if (!sheetRows.TryGetValue(rowIndex, out colDict))
      {
        colDict = new Dictionary<string, CellEntry>();
        // maak nieuwe rij-dictionary
        sheetRows[rowIndex] = colDict;
      }

      // 2. Hergebruik bestaande entry als de kolom al bestaat, anders nieuwe entry aan de buffer toevoegen
      CellEntry entry;
      // Repeated calls for the same sheet, column and row return the same handle, so values set
      // through either call land in one entry.
      if (!colDict.TryGetValue(key, out entry))
      {
        entry = new CellEntry();
        colDict[key] = entry;
        // The handle is registered only once, when its entry is created; this map lets the Set
        // methods find the entry without searching the buffer.
        _cellPositions[entry.Handle] = Tuple.Create(sheetName, rowIndex, key);
      }

      Log.AppendLine("<-GetCell", LogCategory.Info, LogLevel.Debug, true);
      // The handle is an empty placeholder: values set through the Set methods are stored in the
      // entry, not in it, and it belongs to no worksheet DOM.
      return entry.Handle;
    }
    #endregion Write-related stuff
    #region Read-related legacy code
    /// <summary>
    /// Retrieves the cell's text value.
    /// </summary>
    /// <param name="cell">Cell object</param>
    /// <returns>
    /// The text value of the cell.
    /// </returns>
    public string GetValue(OxCell cell)
    {
      Log.AppendLine("GetValue", LogCategory.Info, LogLevel.Debug, true);
      // Returns the v text as stored: for type "s" this is the index, not the text, which
      // GetStringValue resolves.
      if(cell.CellValue == null)
        return string.Empty;

      string result = cell.CellValue.Text;
      Log.AppendLine(string.Format("Value: {0}", result), LogCategory.Info, LogLevel.Debug, true);
      return result;
    }
    #endregion Read-related legacy code
  }
}
