/*
 * Declares a single callback that receives an integer value.
 */
namespace USBTiles
{
    
    public interface IIntegerHandler
    {
        void HandleInteger(int value);
    }
}
