/*
 * Its only constructor is private, so only this class can create instances.
 */
namespace PRIRORA.NetworkTypes
{
    public class TextPrepareEventArgs : PrepareEventArgs
    {
        private TextPrepareEventArgs() : base() { }
    }
}
