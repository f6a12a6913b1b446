/*
 * Declares a contract for one readable and writable string property.
 */
namespace PRIRORA.SerialFramework
{
  public interface AspectAttributeServerLayout
  {
    string EnablePane
    {
      get;
      set;
    }
  }
}
