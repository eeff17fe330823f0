namespace Evnedex.ComponentModel.Specialized
{
   /// <summary>
   /// The process-wide factory type that Runtime.Factories hands out.
   /// </summary>
   public abstract class ExtendedValueFactory
   {
   }

   /// <summary>
   /// The factory Runtime.Factories creates when none is set.
   /// </summary>
   public class DefaultExtendedValueFactory : ExtendedValueFactory
   {
   }
}
