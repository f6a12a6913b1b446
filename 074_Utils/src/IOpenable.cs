/*
 * Pairs a bool-returning Open with a void Close for implementers.
 */
namespace PRIRORA.UtilsLib
{
    public interface IOpenable
    {
        bool Open();

        void Close();
    }
}
