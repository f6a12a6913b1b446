/*
 * Declares an interface with parameterless Reset and Free operations.
 */
namespace PRIRORA.UtilsLib
{
    public interface CommandStack
    {
        void Reset();

        void Free();
    }
}
