/*
 * A prepare-event subtype constructible only through its private constructor.
 */
namespace PRIRORA.NetworkTypes
{
    public class NameValuePrepareEventArgs : PrepareEventArgs
    {
        // Needed for serialization
        private NameValuePrepareEventArgs() { }
    }
}
