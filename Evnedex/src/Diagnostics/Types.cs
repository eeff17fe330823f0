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

   /// <summary>A message: its severity and its text.</summary>
   public class Message
   {
      public MessageType Type { get; set; }

      public string Text { get; set; }
   }

   /// <summary>Carries the message of a MessageEventHandler call.</summary>
   public class MessageEventArgs : System.EventArgs
   {
      public Message Message { get; set; }
   }
}
