/*
 * Abstract base whose explicit IComposesMessages implementations throw NotSupportedException for
 * both overloads, so derived composers refuse every composition request made through the
 * interface.
 */
using SolteRen.ConMon;

using PRIRORA.WelveZo.Implementation.Messaging;

namespace PRIRORA.WelveZo.Implementation
{
    using System;

    using PRIRORA.WelveZo.Implementation.Operations;


    internal abstract class UnsupportedMessageComposer : IComposesMessages
    {
        /// <summary>
        /// Reachable only through an IComposesMessages reference, since the implementation is
        /// explicit.
        /// </summary>
        TxMessage[] IComposesMessages.ComposeMessages<TOperation>(Arguments arguments, string description, string destinationDeviceName)
        {
            throw new NotSupportedException();
        }

        TxMessage[] IComposesMessages.ComposeMessages(Operation operation, Arguments arguments, string description, string destinationDeviceName)
        {
            throw new NotSupportedException();
        }
    }
}
