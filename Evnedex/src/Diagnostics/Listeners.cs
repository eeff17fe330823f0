/*
 * Trace listeners that forward each trace message to Log in the Diagnostics category, one at Info
 * and one at Error. Both route Write through AppendLine, so even Write ends its line, and each
 * call flushes to the writers.
 */
using System.Diagnostics;

namespace Evnedex.Diagnostics
{
   public class EvnedexInfoListener : TraceListener
   {
      public override void Write(string message)
      {
         Log.AppendLine(message, LogCategory.Diagnostics, LogLevel.Info);
      }

      public override void WriteLine(string message)
      {
         Log.AppendLine(message, LogCategory.Diagnostics, LogLevel.Info);
      }
   }

   public class EvnedexDebugListener : TraceListener
   {
      public override void Write(string message)
      {
         Log.AppendLine(message, LogCategory.Diagnostics, LogLevel.Error);
      }

      public override void WriteLine(string message)
      {
         Log.AppendLine(message, LogCategory.Diagnostics, LogLevel.Error);
      }
   }
}
