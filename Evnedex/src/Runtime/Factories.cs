/*
 * Holds one shared ExtendedValueFactory and creates a DefaultExtendedValueFactory on the first
 * read. Setting it to null makes the next read create a fresh default.
 */
using Evnedex.ComponentModel.Specialized;

namespace Evnedex.Runtime
{
   public static class Factories
   {
      private static ExtendedValueFactory _ExtendedValueFactory;
      public static ExtendedValueFactory ExtendedValueFactory
      {
         get
         {
            if (_ExtendedValueFactory == null)
               _ExtendedValueFactory = new DefaultExtendedValueFactory();

            return _ExtendedValueFactory;
         }

         set
         {
            _ExtendedValueFactory = value;
         } 
      }
   }
}
