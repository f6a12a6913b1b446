/*
 * Drives the ML I.32 stage box, the input-only variant, where both router card slots use
 * Standard023InputsOnly and the bulk audio collection is created with counts 32 and 0. Settings
 * returns a new MlI32Settings on each read and fills only the ADC settings. BuildAndRegisterIO
 * keeps the same order as the other ML drivers: base registration, then card IO, then the bulk
 * collection, which is attached before its enumerators go to the cards.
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
    [DeviceClassification("Live I/O ML I.32", true)]
    sealed internal class MlI32DeviceDriver : global::LiveStageBox.MlDeviceDriver
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("LiveStageBox.MlI32DeviceDriver");
        private static readonly SeverityTraceSource s_infoTrace = new SeverityTraceSource("LiveStageBox.MlI32DeviceDriver(info)", SourceLevels.Information);
        /// <summary>
        /// The configuration is static and shared by all instances, and both slots use the
        /// inputs-only card configuration.
        /// </summary>
        public static readonly PRIRORA.RouterCard.Configuration RouterCardConfiguration = new PRIRORA.RouterCard.Configuration(new PRIRORA.IOCard.Configuration[] { PRIRORA.IOCard.Configuration.Standard023InputsOnly, PRIRORA.IOCard.Configuration.Standard023InputsOnly });

        internal MlI32DeviceDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost, RouterCardConfiguration)
        {
            FinishInit();
        }

        public override DeviceSettings Settings
        {
            get
            {
                MlI32Settings settings = new MlI32Settings();
                FillDeviceSettings(settings);

                // Only ADC settings are copied and no DAC array is set, which matches the
                // inputs-only card configuration.
                settings.Adcs = IOCards.AdcSettings().ToArray();

                return settings;
            }
        }

        public override SeverityTraceSource Trace { get { return s_trace; } }
        public override SeverityTraceSource InfoTrace { get { return s_infoTrace; } }

        #region IO
        /// <summary>
        /// This field stays null until BuildAndRegisterIO assigns it.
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
            
            // inputs
            m_bulkIOCollection = new DeviceIOCollection(BulkIOSubHost, 32, 0, Signals.Audio);
            AttachIO(m_bulkIOCollection);
            // This is the same call as in the 32.32 driver, and only the counts given to the
            // collection differ.
            IOCards.BuildAnalogueIO(m_bulkIOCollection.Inputs.GetEnumerator(), m_bulkIOCollection.Outputs.GetEnumerator());
        }
        #endregion
    }
}
