/*
 * Contract with two parameterless void methods, Reset and Free.
 */
namespace PRIRORA.UtilsLib
{
    public interface TextFileSite
    {
        void Reset();

        void Free();
    }
}
