namespace PRIRORA.WelveZo.Implementation.Operations {

    /// <summary>
    /// An echo operation.
    /// </summary>
    [OpCodeAttribute(4)]
    public sealed class EchoOperation : Operation {
    }

    /// <summary>
    /// An operation that when requested only returns an acknowledgement.
    /// This is used to send a no-op control parcel that will still be
    /// acknowledged in the event that a more useful control parcel is
    /// not available
    /// </summary>
    [OpCodeAttribute(0)]
    public class NoOperation : Operation {
    }
}
