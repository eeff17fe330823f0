/*
 * Holds one spreadsheet cell as three strings: its reference, its Open XML type code and its value
 * as text. All fields are readonly and are set only by the internal constructor, so instances are
 * built within this assembly and never change afterwards. Empty is a single shared instance whose
 * three fields are all null.
 */
namespace Evnedex.IO.Interop.Excel
{
    /// <summary>
    /// Rauwe celwaarde in standaardvorm.
    /// </summary>
    public sealed class RawCell
    {
        /// <summary>
        /// Celverwijzing in A1-notatie.
        /// </summary>
        public readonly string Ref;

        /// <summary>
        /// Standaard cel type-indicatie.
        /// </summary>
        /// <remarks>
        /// This field matches the Ecma Open XML specification for the t= attribute
        /// http://www.ecma-international.org/publications/standards/Ecma-376.htm
        /// 
        /// | Value     | Description                                                                |
        /// |-----------|----------------------------------------------------------------------------|
        /// |b          | Cell containing a boolean.                                                 |
        /// |d          | Cell contains a date in the ISO 8601 format.                               |
        /// |e          | Cell containing an error.                                                  |
        /// |inlineStr  | Cell containing an (inline) rich string, i.e., not in the shared string   | 
        /// |           | table. If this cell type is used, the cell value is in the is element      | 
        /// |           | rather than the v element in the cell (c element).                         |
        /// |n          | Cell containing a number.                                                  |
        /// |s          | Cell containing a shared string.                                           |
        /// |str        | Cell containing a formula string.                                          |
        /// |__empty__  | Cell containing an empty value.                                            |
        /// </remarks>
        public readonly string Type;

        /// <summary>
        /// Waarde in tekstuele vorm.
        /// </summary>
        public readonly string Text;

        /// <summary>
        /// Stores the values exactly as given, with no checks; nulls are accepted, as Empty shows.
        /// </summary>
        internal RawCell(string cellRef, string type, string text)
        {
            // In A1 notation "B3" names column B, row 3, and "AA1" is the first row of the 27th
            // column.
            Ref = cellRef;
            // The type code is stored unparsed, so the caller must read Text as a number, date or
            // boolean according to this code.
            Type = type;
            Text = text;
        }

        /// <summary>
        /// Lege cel.
        /// </summary>
        public static readonly RawCell Empty = new RawCell(null, null, null);
    }
}
