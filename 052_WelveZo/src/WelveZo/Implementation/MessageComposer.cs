/*
 * Builds outgoing messages for an operation. The generic overload looks up the operation type in
 * the imported OperationContainer. Either overload then asks the operation to build its payloads
 * from the arguments and wraps each payload in a TxMessage carrying Constants.JalveVikId. MEF
 * shares one instance and exports it both as IComposesMessages and as itself.
 */
namespace PRIRORA.WelveZo.Implementation
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;

    using SolteRen.ConMon;

    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Messaging;
    using PRIRORA.WelveZo.Implementation.Operations;
    using PRIRORA.WelveZo.Implementation.Streaming;


    /// <summary>
    /// Used to create message byte streams
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IComposesMessages))]
    [Export]
    sealed class MessageComposer : IComposesMessages
    {
        readonly OperationContainer operations;

        [ImportingConstructor]
        MessageComposer(OperationContainer operations)
        {
            this.operations = operations;
        }

        public TxMessage[] ComposeMessages<TOperation>(Arguments arguments, string destinationDeviceName = null) where TOperation : Operation
        {
            Type operationType = typeof(TOperation);

            Operation operation;

            // An operation type not registered in the container throws NotSupportedException
            // instead of returning no messages.
            if (!this.operations.TryGetOperation(operationType, out operation))
            {
                throw new NotSupportedException(operationType + " is not supported");
            }

            return this.ComposeMessages(operation, arguments, destinationDeviceName);
        }

        public TxMessage[] ComposeMessages(Operation operation, Arguments arguments, string destinationDeviceName = null)
        {
            // A null or empty device name selects the TxMessage constructor without a destination;
            // one message results per payload.
            return operation.BuildMessagePayloads(arguments)
                .Select(payload => string.IsNullOrEmpty(destinationDeviceName)
                                       ? new TxMessage(Constants.JalveVikId, payload)
                                       : new TxMessage(destinationDeviceName, Constants.JalveVikId, payload)).ToArray();
        }
    }
}
