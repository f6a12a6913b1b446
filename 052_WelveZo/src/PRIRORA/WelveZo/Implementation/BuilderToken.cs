/*
 * Abstract base that implements IComposesMessages in name only: both explicit composition methods
 * throw NotSupportedException, so a derived token can be passed where a composer is expected, but
 * any call through that interface fails.
 */
using System;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
using SolteRen.ConMon;


namespace PRIRORA.WelveZo.Implementation
{
    abstract class BuilderToken : IComposesMessages
    {
        protected BuilderToken()
        {
        }

        TxMessage[] IComposesMessages.ComposeMessages<TOperation>(Arguments arguments, string destinationDeviceName)
        {
            throw new NotSupportedException();
        }

        TxMessage[] IComposesMessages.ComposeMessages(Operation operation, Arguments arguments, string destinationDeviceName)
        {
            throw new NotSupportedException();
        }
    }
}
