/*
 * Turns values into readable text for logging. The object overload of BuildValueString prints
 * simple values directly and walks sequences and public properties recursively, using GetIndent
 * and CanConvertToString. The Exception overload writes one block per exception in the
 * inner-exception chain. Log reaches both through its Append overloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;

namespace Evnedex.Diagnostics
{
   public static class Extensions
   {
      public static string GetIndent(int indent)
      {
         // Three spaces per level, so 2 gives six spaces, and 0 or a negative count gives an empty
         // string.
         string text = "";
         for (int i = 0; i < indent; i++)
         {
            text += "   ";
         }

         return text;
      }

      public static bool CanConvertToString(Type type)
      {
         // Types accepted here are printed through string.Format. Enums count, so an enum value
         // shows its name.
         if (type.IsPrimitive)
            return true;

         if (type.IsEnum)
            return true;

         if (type.BaseType != null && type.BaseType.IsPrimitive)
            return true;

         if (type == typeof(DateTime))
            return true;

         if (type == typeof(String))
            return true;

         if (type == typeof(Decimal))
            return true;

         return false;
      }

      public static String BuildValueString(this Exception e)
      {
         var text = string.Empty;

         // Recursing first puts the innermost exception's block at the top and the outermost at
         // the bottom.
         if (e.InnerException != null)
            text += BuildValueString(e.InnerException);

         text += string.Format("Source\t\t: {0}\r\n", ((e.Source != null) ? (e.Source.Trim()) : ("Unknown")));
         text += string.Format("Method\t\t: {0}\r\n", ((e.TargetSite != null) ? (e.TargetSite.Name) : ("Unknown")));
         // Date, time and computer name are taken when the text is built, not when the exception
         // was thrown.
         text += string.Format("Date\t\t: {0}\r\n", DateTime.Now.ToShortDateString());
         text += string.Format("Time\t\t: {0}\r\n", DateTime.Now.ToLongTimeString());
         text += string.Format("Computer\t: {0}\r\n", Dns.GetHostName());
         text += string.Format("Error\t\t: {0}\r\n", ((e.Message != null) ? (e.Message.Trim()) : ("Unknown")));
         text += string.Format("Stack Trace: \r\n{0}\r\n", ((e.StackTrace != null) ? (e.StackTrace) : ("Unknown")));
         text += "^^-------------------------------------------------------------------^^\r\n";

         return text;
      }

      /// <summary>
      /// Like Log.LogObject, only five levels are walked, which also ends an object graph that
      /// refers back to itself; a deeper object gives only its type name.
      /// </summary>
      public static String BuildValueString(this object o, int indent = 0)
      {
         var sb = new StringBuilder();

         // The checks run in order. A string is also IEnumerable, but CanConvertToString catches
         // it first, so it prints as text rather than as characters.
         if (o == null)
         {
            sb.Append("NULL");
         }
         else if (CanConvertToString(o.GetType()))
         {
            sb.Append(string.Format("{0}", o));
         }
         else if (indent >= 5)
         {
            sb.Append(o.GetType().Name);
         }
         else if (o is IEnumerable)
         {
            var enumerable = o as IEnumerable;
            // For a List<int> holding 7 and 8 at indent 0, this yields List`1, then the lines [0]:
            // 7 and [1]: 8.
            sb.Append(o.GetType().Name);

            var i = 0;

            foreach (var item in enumerable)
            {
               try
               {
                  sb.AppendLine();
                  sb.Append(string.Format("{0}[{1}]: ", GetIndent(indent), i));
                  sb.Append(BuildValueString(item, indent + 1));
               }
               catch (Exception e)
               {
                  sb.Append("ERROR!" + e.Message);
               }

               i++;
            }
         }
         else
         {
            sb.Append(o.GetType().Name);

            foreach (var property in o.GetType().GetProperties())
            {
               try
               {
                  sb.AppendLine();
                  sb.Append(string.Format("{0}{1}: ", GetIndent(indent), property.Name));
                  // A getter that throws, including an indexed property read with no index, leaves
                  // ERROR! and the message after the property name, and the walk goes on.
                  sb.Append(BuildValueString(property.GetValue(o), indent + 1));
               }
               catch (Exception e)
               {
                  sb.Append("ERROR!" + e.Message);
               }
            }
         }

         return sb.ToString();
      }
   }
}
