/*
 * Declares a single callback that receives an integer index.
 */
namespace USBTiles
{
    
    public interface IIndexHandler
    {
        void HandleIndex(int index);
    }
}
