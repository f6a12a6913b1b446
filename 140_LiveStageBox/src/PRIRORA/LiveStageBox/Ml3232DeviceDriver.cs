/*
 * Drives the ML 32.32 stage box, which has a router card with two Standard023 IO cards and a bulk
 * audio collection created with counts 32 and 32. BuildAndRegisterIO runs the base registration,
 * then the per-card IO, then creates and attaches the bulk collection and passes its input and
 * output enumerators to the cards for analogue IO. Settings builds a new Ml3232Settings on every
 * read, with ADC and DAC settings taken from the cards.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.RouterCard;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;

namespace PRIRORA.LiveStageBox
{
    [DeviceClassification("Live I/O ML 32.32", true)]
    sealed internal class Ml3232DeviceDriver : global::LiveStageBox.MlDeviceDriver
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("LiveStageBox.Ml3232DeviceDriver");
        private static readonly SeverityTraceSource s_infoTrace = new SeverityTraceSource("LiveStageBox.Ml3232DeviceDriver(info)", SourceLevels.Information);
        /// <summary>
        /// The configuration is static, shared by every instance and passed to the base
        /// constructor, and both slots use the same card configuration.
        /// </summary>
        public static readonly PRIRORA.RouterCard.Configuration RouterCardConfiguration = new PRIRORA.RouterCard.Configuration(new PRIRORA.IOCard.Configuration[] { PRIRORA.IOCard.Configuration.Standard023, PRIRORA.IOCard.Configuration.Standard023 });

        internal Ml3232DeviceDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost, RouterCardConfiguration )
        {
            FinishInit();
        }

        public override SeverityTraceSource Trace { get { return s_trace; } }
        public override SeverityTraceSource InfoTrace { get { return s_infoTrace; } }

        public override DeviceSettings Settings
        {
            get
            {
                Ml3232Settings settings = new Ml3232Settings();
                FillDeviceSettings(settings);

                // ToArray copies the card sequences, so the returned settings hold arrays fixed at
                // the time of the read.
                settings.Adcs = IOCards.AdcSettings().ToArray();
                settings.Dacs = IOCards.DacSettings().ToArray();

                return settings;
            }
        }

        #region IO

        /// <summary>
        /// This field is null until BuildAndRegisterIO assigns it, so BulkDeviceIO returns null
        /// before IO is built.
        /// </summary>
        private DeviceIOCollection m_bulkIOCollection;
        protected override DeviceIOCollection BulkDeviceIO
        {
            get { return m_bulkIOCollection; }
        }

        protected override void BuildAndRegisterIO(SolraLor.Domains.Host netHost)
        {
            base.BuildAndRegisterIO(netHost);

            BuildAndRegisterCardIO(netHost);

            // bulk IO
            m_bulkIOCollection = new DeviceIOCollection(BulkIOSubHost, 32, 32, Signals.Audio);
            AttachIO(m_bulkIOCollection);
            IOCards.BuildAnalogueIO(m_bulkIOCollection.Inputs.GetEnumerator(), m_bulkIOCollection.Outputs.GetEnumerator());
        }
        #endregion        
    }
}
