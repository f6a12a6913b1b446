/*
 * Declares a real-value converter: Prepare takes preparation arguments, and Convert receives a
 * display string generator, the value, its real preparation arguments and a flag.
 */
namespace USBTiles
{
    using PRIRORA.DisplayUtils;
    using PRIRORA.NetworkTypes;
    
    
    public interface IRealValueConverter
    {
        void Prepare(PrepareEventArgs args);
        void Convert(ValueDisplayStringGenerator generator, RealValueEventArgs value, RealPrepareEventArgs prepare, bool flag);
    }
}
