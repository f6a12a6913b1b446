/*
 * Declares parameterless Reset and Free methods, both returning nothing.
 */
namespace PRIRORA.UtilsLib
{
    public interface IResettable
    {
        void Reset();
        void Free();
    }
}
