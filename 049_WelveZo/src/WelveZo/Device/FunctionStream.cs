/*
 * Event arguments carrying one Arguments instance, set at construction and returned unchanged by
 * the read-only JoinDirectory property.
 */
using System;
using PRIRORA.WelveZo.Implementation.Operations;

namespace PRIRORA.WelveZo.Device
{
    internal sealed class FunctionStream : EventArgs
    {
        private readonly Arguments arguments;

        public FunctionStream(Arguments arguments)
        {
            this.arguments = arguments;
        }

        public Arguments JoinDirectory
        {
            get { return arguments; }
        }
    }
}
