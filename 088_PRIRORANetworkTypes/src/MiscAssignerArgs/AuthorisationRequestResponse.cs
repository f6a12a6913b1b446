/*
 * Request outcome; None (0) is the default, followed by Failed and Succeeded.
 */
namespace PRIRORA.NetworkTypes.MiscAssignerArgs
{
    public enum AuthorisationRequestResponse
    {
        None,
        Failed,
        Succeeded
    };
}
