/*
 * Carries one Arguments value as event data, set at construction and read back through the
 * read-only Arguments property.
 */
namespace PRIRORA.WelveZo.Device
{
    using System;

    using PRIRORA.WelveZo.Implementation.Operations;

    /// <summary>
    /// Fwd event argument for device acknowledgement.
    /// </summary>
    sealed class ArgumentsEventArgs : EventArgs
    {
        private readonly Arguments arguments;

        public ArgumentsEventArgs(Arguments arguments)
        {
            this.arguments = arguments;
        }

        public Arguments Arguments => arguments;
    }
}
