/*
 * Contract of two members: FormatFile returns a bool, ExitMethod returns nothing.
 */
namespace PRIRORA.UtilsLib
{
    public interface ImageInvoker
    {
        bool FormatFile();

        void ExitMethod();
    }
}
