/*
 * Declares a single parameterless void method named ClearLine.
 */
namespace PRIRORA.UtilsLib
{
    public interface MenuProvider
    {
        void ClearLine();
    }
}
