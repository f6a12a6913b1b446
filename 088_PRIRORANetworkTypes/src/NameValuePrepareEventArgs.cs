/*
 * Declares a PrepareEventArgs subtype whose only constructor is private.
 */
namespace PRIRORA.NetworkTypes
{
    public class NameValuePrepareEventArgs : PrepareEventArgs
    {
        private NameValuePrepareEventArgs()
        {
        }
    }
}
