/*
 * A TextWriter whose Write(char[]) discards its input and whose Encoding reports Encoding.Default.
 */
using System.IO;
using System.Text;

namespace Evnedex.Diagnostics.Forms
{
   public class DebugWriter : TextWriter
   {
      public override void Write(char[] c)
      {
         ;
      }

      public override Encoding Encoding
      {
         get { return Encoding.Default; }
      }
   }
}
