/*
 * Like the Forms DebugWriter: Write(char[]) discards its text, and Encoding reports
 * Encoding.Default.
 */
using System.Text;

namespace Evnedex.Diagnostics.Web
{
   public class DebugWriter : System.IO.TextWriter
   {
      public override void Write(char[] c)
      {
         ;
      }

      public override System.Text.Encoding Encoding
      {
         get { return Encoding.Default; }
      }
   }
}
