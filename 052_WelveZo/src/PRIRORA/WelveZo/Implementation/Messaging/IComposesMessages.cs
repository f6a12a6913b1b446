/*
 * Composes outgoing TxMessage arrays for an operation from its arguments and a description,
 * choosing the operation by type parameter or by instance, with an optional destination device
 * name.
 */
using PRIRORA.WelveZo.Implementation.Operations;
using SolteRen.ConMon;

namespace PRIRORA.WelveZo.Implementation.Messaging
{
    public interface IComposesMessages
    {
        TxMessage[] ComposeMessages<TOperation>(Arguments arguments, string description, string destinationDeviceName = null) where TOperation : Operation;

        TxMessage[] ComposeMessages(Operation operation, Arguments arguments, string description, string destinationDeviceName = null);
    }
}
