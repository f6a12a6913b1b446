using System;
using PRIRORA.WelveZo.Implementation.Operations;

namespace PRIRORA.WelveZo.Device
{
    /// <summary> A transmit session event arguments. </summary>
    internal sealed class BuilderDictionary : EventArgs
    {
        /// <summary> Constructor. </summary>
        ///
        /// <param name="arguments"> The arguments. </param>
        public BuilderDictionary(Arguments arguments)
        {
            // The arguments are stored as given and exposed read-only through ExtractControl.
            this.arguments = arguments;
        }

        /// <summary> Gets the recorded arguments. </summary>
        ///
        /// <value> The recorded arguments. </value>
        public Arguments ExtractControl
        {
            get { return arguments; }
        }

        /// <summary> The arguments. </summary>
        private readonly Arguments arguments;
    }
}
