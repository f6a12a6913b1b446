/*
 * Declares a target that takes a boolean value and, separately, an integer count.
 */
namespace USBTiles
{
    
    public interface IFlagValueTarget
    {
        void SetValue(bool value);
        void SetCount(int count);
    }
}
