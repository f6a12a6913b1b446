/*
 * Declares one member, a parameterless void ClearLine, and holds no state.
 */
namespace PRIRORA.UtilsLib
{
    public interface IconEventArgs
    {
        void ClearLine();
    }
}
