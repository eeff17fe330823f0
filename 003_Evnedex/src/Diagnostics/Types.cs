namespace Evnedex.Diagnostics
{
   /// <summary>Defines a specifier for a message's severity.</summary>
   public enum MessageType
   {
      /// <summary>
      /// Undefined is 0, so a MessageType that is never set reads as Undefined.
      /// </summary>
      Undefined,

      Error,
      Warning,
      Information,
      Question,
   }

   /// <summary>MessageEventHandler is simply a delegate, therefore subscribers that use
   /// this as a return type cannot return a value.</summary>
   public delegate void MessageEventHandler(object sender, MessageEventArgs e);
}
