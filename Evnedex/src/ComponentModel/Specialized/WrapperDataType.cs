/*
 * Names two kinds of wrapped data: settings and a service.
 */
namespace Evnedex.ComponentModel.Specialized
{
   public enum WrapperDataType
   {
      Settings,
      Service     
   }
}
