/*
 * Naming and ownership for channels that transmit audio. The name is rebuilt whenever the browsing
 * channel is set, and also when RefreshName is called directly. BuildName takes the name generated
 * from the browsing channel, falls back to the channel number, and appends " (Comp)" for
 * compensated channels. For example, channel 5 with no generated name gives "5 (Comp)". The result
 * is pushed into the name parameter when one exists. Every transmitted channel reports
 * StageBoxControl as its ownership domain.
 */
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Construction;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using System.Text;

namespace PRIRORA.DanteStageBox.Driver
{
    internal abstract partial class TransmittedAudioChannel<TParameterId> : AudioChannel<TParameterId>, ITransmittedChannel where TParameterId : struct
    {
        #region Functionality

        #region Construction/destruction

        /// <summary>
        /// Three-argument constructor that passes false for the flag of the full constructor.
        /// </summary>
        protected TransmittedAudioChannel(Slot slot,
            int number,
            ParameterRangeBuilder parameterRangeBuilder)
            : this(slot, number, parameterRangeBuilder, false)
        {
        }

        #endregion

        #region Implementation of ITransmittedChannel

        private SolteRen.Browsing.Channel browsingChannel;
        SolteRen.Browsing.Channel ITransmittedChannel.BrowsingChannel
        {
            get => browsingChannel;
            set
            {
                browsingChannel = value;
                // Refreshes after storing the value so BuildName sees the new browsing channel.
                RefreshName();
            }
        }

        /// <summary>
        /// Readonly, so a channel's compensated state is fixed at construction.
        /// </summary>
        private readonly bool isCompensated;

        protected abstract StringDeviceParameter NameDeviceParameter { get; }
        public void RefreshName()
        {
            StringDeviceParameter nameParameter = NameDeviceParameter;

            // Channels without a name parameter are skipped silently.
            if (!(nameParameter is null))
            {
                nameParameter.ProcessNativeValue(BuildName());
            }
        }

        private string BuildName()
        {
            var name = new StringBuilder();

            // When no name is generated, the number is written with the invariant culture, so
            // channel 12 is always "12".
            name.Append(DanteDeviceIO.GenerateNameFromChannel(browsingChannel) ?? Number.ToString(System.Globalization.CultureInfo.InvariantCulture));

            if (isCompensated)
            {
                name.Append(" (Comp)");
            }

            return name.ToString();
        }

        #endregion

        #region Implementation of IOwnable

        /// <summary>
        /// Sealed, so no transmitted channel type, compensated inputs included, can report a domain
        /// other than StageBoxControl.
        /// </summary>
        public sealed override DomainId? OwnershipDomainId => DomainId.StageBoxControl;

        #endregion

        #endregion
    }
}
