/*
 * Sends exceptions to a list of handlers. Exceptions.Handle copies the registered handlers under a
 * lock and calls DoHandle on each. When none are registered, it falls back to a
 * DefaultExceptionHandler. The default handler also hooks the AppDomain's unhandled exceptions,
 * writes each exception to Log and then raises its Handle event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Evnedex.Diagnostics
{
   public delegate void ExceptionEventHandler(object sender, ExceptionEventArgs e);

   public abstract class ExceptionHandler
   {
      public abstract void DoHandle(Exception x);
   }

   public class ExceptionEventArgs
   {
      public Exception Exception { get; set; }
   }

   public class DefaultExceptionHandler : ExceptionHandler
   {
      public event ExceptionEventHandler Handle;

      public DefaultExceptionHandler()
      {
         // Each instance subscribes here, so every DefaultExceptionHandler created, including the
         // fallback, also receives exceptions that no code caught.
         AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
      }

      protected void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
      {
         DoHandle(e.ExceptionObject as Exception);
      }

      public override void DoHandle(Exception x)
      {
         Log.Append(x);

         // The exception is logged before subscribers run, so it is recorded even if a subscriber
         // throws.
         if (Handle != null)
            Handle(this, new ExceptionEventArgs() { Exception = x });
      }
   }

   [ComVisible(false)]
   public static class Exceptions
   {
      /// <summary>
      /// Every use of the list takes its lock, and Handle runs the handlers from a copy, so
      /// registering while Handle runs from another thread is safe.
      /// </summary>
      private static List<ExceptionHandler> Handlers = new List<ExceptionHandler>();

      public static void Register(ExceptionHandler handler)
      {
         lock (Handlers)
            Handlers.Add(handler);
      }

      public static void Unregister(ExceptionHandler handler)
      {
         lock (Handlers)
            Handlers.Remove(handler);
      }

      public static void Handle(Exception x)
      {
         List<ExceptionHandler> handlers;
         lock (Handlers)
         {
            // The fallback stays in the list. It is created again only when a later call finds the
            // list empty after every handler was unregistered.
            if (Handlers.Count() == 0)
               Handlers.Add(new DefaultExceptionHandler());
            handlers = Handlers.ToList();
         }

         foreach (var h in handlers)
         {
            h.DoHandle(x);
         }
      }
   }
}
