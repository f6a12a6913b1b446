/*
 * Names an audio channel driver after the Dante channel it is browsed to. Assigning the channel
 * through ITransmittedChannel stores it and at once rewrites the name parameter that the subclass
 * supplies. When no browsed name can be generated, the name falls back to the channel Number, and
 * compensated instances get a " (Comp)" suffix. Ownership is fixed to the audio domain for every
 * subclass.
 */
using System.Globalization;
using System.Text;

using SolteRen.Browsing;

using PRIRORA.WelveZo.Ownership;

using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;

using SolraLor.Domains;

using TempestDante.IODevice;
using TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Base for audio input channel drivers whose name follows the browsed channel.
    /// </summary>
    internal abstract partial class ClientSite<TParameterId> : AudioChannel<TParameterId>, ITransmittedChannel where TParameterId : struct
    {
        private Channel browsingChannel;
        private readonly bool isCompensated;

        /// <summary>
        /// The parameter holding the channel name.
        /// </summary>
        protected abstract StringDeviceParameter DetachAndJoinDirectory { get; }

        /// <summary>
        /// Chains to the four-argument constructor with false as the last argument, while
        /// SelectionScope calls that overload with true.
        /// </summary>
        protected ClientSite(Slot slot, int index, ParameterRangeBuilder rangeBuilder)
            : this(slot, index, rangeBuilder, false)
        {
        }

        /// <summary>
        /// This is an explicit interface member, so the channel can only be set through an
        /// ITransmittedChannel reference. Every assignment, null included, triggers RefreshName.
        /// </summary>
        Channel ITransmittedChannel.BrowsingChannel
        {
            get
            {
                return browsingChannel;
            }
            set
            {
                browsingChannel = value;
                RefreshName();
            }
        }

        /// <summary>
        /// Updates the name parameter from the browsed channel.
        /// </summary>
        public void RefreshName()
        {
            StringDeviceParameter nameParameter = DetachAndJoinDirectory;
            // A subclass may return null here, and then the name is left untouched.
            if (nameParameter != null)
            {
                ((DeviceParameter<string, string>)nameParameter).ProcessNativeValue(BuildName());
            }
        }

        private string BuildName()
        {
            var name = new StringBuilder();
            string channelName = DanteDeviceIO.GenerateNameFromChannel(browsingChannel);
            // Example: if no name is generated for channel 3 of a compensated instance, the result
            // is "3 (Comp)".
            if (channelName == null)
            {
                channelName = Number.ToString(CultureInfo.InvariantCulture);
            }
            name.Append(channelName);
            if (isCompensated)
            {
                name.Append(" (Comp)");
            }
            return name.ToString();
        }

        /// <summary>
        /// Sealed, so no subclass can move its ownership out of the audio domain.
        /// </summary>
        public sealed override DomainId? OwnershipDomainId
        {
            get
            {
                return DomainId.AudioDomainId;
            }
        }
    }
}
