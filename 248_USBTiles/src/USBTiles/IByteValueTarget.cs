/*
 * Declares a target that receives one byte value through SetValue.
 */
namespace USBTiles
{
    
    public interface IByteValueTarget
    {
        void SetValue(byte value);
    }
}
