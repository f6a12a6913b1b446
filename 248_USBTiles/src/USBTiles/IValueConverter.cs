/*
 * Declares a converter whose Prepare takes preparation arguments and whose Convert takes a value.
 */
namespace USBTiles
{
    using PRIRORA.NetworkTypes;
    
    
    public interface IValueConverter
    {
        void Prepare(PrepareEventArgs args);
        void Convert(ValueEventArgs value);
    }
}
