/*
 * Static logging. Each Append passes a category filter and a level filter, then adds a timestamp
 * and collects the text in a shared buffer. When flush is true, the buffer is written to every
 * TextWriter in Writers and cleared. The static constructor creates the locks and calls
 * Initialize, which starts with no writers, Level Debug and no category filter, so nothing reaches
 * output until a writer is added. LogObject walks an object's properties or array elements and
 * sends each piece through Append.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Evnedex.Diagnostics
{
   /// <summary>
   /// Lower values are more severe; a message passes when its level is at or below Level, and
   /// none passes when Level is Disabled.
   /// </summary>
   public enum LogLevel
   {
      Undefined = -1,

      Always,
      Fatal,
      Error,
      Warning,
      Info,
      Support,
      Debug,
      Disabled,

      Num
   }

   // All categories to be logged.
   public enum LogCategory
   {
      Undefined = -1,

      Diagnostics = 0,
      Exceptions,
      Linq,
      Performance,
      Test,
      General,
      Trace,
      Info,

      Num
   }

   public static class Log
   {
      public static List<TextWriter> Writers { get; set; }

      public static LogLevel Level { get; set; }

      public static LogCategory Category { get; set; }

      private static object AppendLock;

      private static object FlushLock;

      private static StringBuilder Buffer { get; set; }

      static Log()
      {
         AppendLock = new object();

         FlushLock = new object();

         Initialize();
      }

      public static void Initialize()
      {
         // Calling Initialize again replaces Writers with an empty list, dropping any writers
         // added before.
         Writers = new List<TextWriter>();

         // Initialize logging category and level.
         Level = LogLevel.Debug;

         // Undefined turns the category filter off; any other value lets through only messages of
         // that exact category.
         Category = LogCategory.Undefined;

         Buffer = new StringBuilder();
      }

      public static void AppendLine(string text, LogCategory category = LogCategory.Diagnostics, LogLevel level = LogLevel.Error, bool flush = true)
      {
         Append(string.Format("{0}\r\n", text), category, level, flush);
      }

      public static void Append(string text, LogCategory category, LogLevel level)
      {
         Append(text, category, level, true);
      }

      public static void Append(string text, LogCategory category, LogLevel level, bool flush)
      {
         lock (AppendLock)
         {
            if (Category != LogCategory.Undefined && Category != category)
               return; // Filtering is applied and this does not meet our expectations.

            // With Level at Debug, Always through Debug all pass; Disabled lets no message through.
            if (Level < level || Level == LogLevel.Disabled)
               return;

            // Every Append call gets its own timestamp, so text built from several calls, as in
            // LogObject, carries one timestamp per piece.
            Buffer.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text);

            if (flush)
            {
               // Flush writes the whole buffer, including text held back by earlier calls with
               // flush false. Clearing right after keeps that text from being written twice.
               Flush();

               Buffer.Clear();
            }
         }
      }

      public static void Append(Exception e)
      {
         // The Exception overload of BuildValueString is chosen here. Exceptions go under
         // Diagnostics at Always, so they pass every Level from Always to Debug but are dropped
         // when Category is set to anything else.
         Append(e.BuildValueString(), LogCategory.Diagnostics, LogLevel.Always);  // Append exceptions that are generated.
      }

      public static void Append(Message m, LogCategory category, LogLevel level)
      {
         // For a Message, this gives Message, then the lines Type: Error and Text: followed by its
         // text, because the object overload of BuildValueString walks its properties.
         Append(m.BuildValueString(), category, level); // Append message properties.
      }

      public static void Append(Exception e, string text)
      {
         // This text is held in the buffer without flushing, so it and the exception block reach
         // the writers in one write.
         Append(text, LogCategory.Diagnostics, LogLevel.Always, false);
         Append(e.BuildValueString(), LogCategory.Diagnostics, LogLevel.Always);  // Append exceptions that are generated.
      }

      public static void Flush()
      {
         // Flush leaves Buffer as it is; only Append clears it.
         foreach (var writer in Writers)
         {
            writer.Write(Buffer.ToString());
            writer.Flush();
         }
      }

      public static bool IsDisplayable(Type type)
      {
         // Unlike CanConvertToString, this does not treat enums as displayable, so LogObject
         // prints an enum value as its type name only.
         if (type.IsPrimitive)
         {
            // Value can be returned with formatting below.  (IE: Int, Bool, etc..
            return true;
         }

         if (type == typeof(DateTime))
         {
            return true;
         }

         if (type == typeof(string))
         {
            return true;
         }

         if (type == typeof(decimal))
         {
            return true;
         }

         if (type.BaseType != null && type.BaseType.IsPrimitive)
         {
            return true;
         }

         return false;
      }

      public static bool IsDisplayable(PropertyInfo info)
      {
         return IsDisplayable(info.PropertyType);
      }

      private static string GetIndent(int indent)
      {
         string text = "";
         for (int i = 0; i < indent; i++)
         {
            text += "   ";
         }

         return text;
      }

      public static void LogObject(object obj, LogCategory category, LogLevel level)
      {
         // Starting at indent 1 means the top object and four more levels are walked before the
         // guard below stops the recursion.
         LogObject(1, obj, category, level);
      }

      public static void LogObject(int indent, object obj, LogCategory category, LogLevel level)
      {
         if (indent > 5)
            return; // Recursing into different directions. Stop it here we only want 5 layers deep.

         if (obj != null)
         {
            if (IsDisplayable(obj.GetType()))
            {
               Append(string.Format("{0}{1}", GetIndent(indent + 1), obj), category, level);
            }
            else
            {
               Append(GetIndent(indent) + obj.GetType().Name + "\r\n", category, level);

               if (obj.GetType().IsArray)
               {
                  // Only arrays are walked element by element; other collections such as lists are
                  // walked by their properties instead.
                  foreach (var child in (obj as System.Array))
                  {
                     LogObject(indent + 1, child, category, level);
                     Append("\r\n", category, level);
                  }
               }
               else
               {
                  foreach (var info in obj.GetType().GetProperties())
                  {
                     // The name goes out without a line end, so a displayable value lands on the
                     // same line. A nested object's indented type name also starts on that line.
                     Append(string.Format("{0}{1}: ", GetIndent(indent + 1), info.Name), category, level);

                     if (IsDisplayable(info))
                     {
                        try
                        {
                           Append(string.Format("{0}", info.GetValue(obj, null)), category, level);
                        }
                        catch (Exception e)
                        {
                           Append(string.Format("Unable to display \"{0}\"", info.PropertyType), category, level);
                           // The failure is logged through Append(Exception), under Diagnostics at
                           // Always, not under the caller's category and level.
                           Append(e);
                        }

                        Append("\r\n", category, level);
                     }
                     else
                     {
                        // A derived class that should be recursed into.
                        try
                        {
                           LogObject(indent + 1, info.GetValue(obj, null), category, level);
                        }
                        catch (Exception e)
                        {
                           Append(string.Format("Unable to log object \"{0}\"", info.PropertyType), category, level);
                           Append(e);
                        }

                        Append("\r\n", category, level);
                     }
                  }
               }
            }
         }

      }
   }
}
