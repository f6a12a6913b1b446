/*
 * Defines a driver for generic Dante devices, a factory that builds it, and the "Generic"
 * classification they share. The class attribute ties the driver to that classification by its
 * constant name, and the factory reports the driver type and constructs one per call from a host
 * and an index. The driver accepts any browsed device, and once pre-integration settings supply
 * capabilities it reports their input and output counts instead of the base counts.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace GenericDanteDevice
{
    [DeviceClassification(GenericDanteDeviceClassification.ClassificationName, false)]
    [DeviceSpecification(GenericDanteDeviceDriver.MaxAudioChannels, GenericDanteDeviceDriver.MaxAudioChannels, 0, 0, (ushort)0, 0)]
    sealed class GenericDanteDeviceDriver : DanteDeviceDriver
    {
        public GenericDanteDeviceDriver(IHostsDevices host, ushort indexOnHost) 
            : base(host, indexOnHost) {
            PriroraAssert.Assert( host != null );
        }

        private static readonly SeverityTraceSource mTraceInfo = new SeverityTraceSource("GenericDanteDevice");
        private static readonly SeverityTraceSource mTrace = new SeverityTraceSource("GenericDanteDevice(info)",
                                                                                      SourceLevels.Information);

        public override SeverityTraceSource Trace
        {
            get { return mTraceInfo; }
        }

        public override SeverityTraceSource InfoTrace
        {
            get { return mTrace; }
        }


        /// <summary>
        /// This is a constant because the DeviceSpecification attribute above uses it for its first
        /// two values.
        /// </summary>
        private const ushort MaxAudioChannels = 512;
        private Capabilities mCapabilities;
        
        protected override void ApplyPreIntegrationSettings( DeviceSettings deviceSettings )
        {
            // The base settings are applied first; capabilities are then taken only when the
            // settings object implements IHasCapabilities, and otherwise the earlier value, null
            // at first, is kept.
            base.ApplyPreIntegrationSettings( deviceSettings );

            var hasCaps = deviceSettings as IHasCapabilities;
            if( hasCaps != null )
            {
                mCapabilities = hasCaps.Capabilities;
            }
        }

        protected override bool IsCompatibleWithBrowsedDevice( BrowsedDeviceProperties browsedDeviceProperties )
        {
            // Any browsed device passes, whatever its properties.
            return true;
        }

        protected override ushort GetAudioInputCount()
        {
            // While no capabilities are known, the base count is used; the ushort cast keeps only
            // the low 16 bits, so in an unchecked context 70000 becomes 4464.
            return mCapabilities == null ? base.GetAudioInputCount() : (ushort)mCapabilities.NumInputs;
        }

        protected override ushort GetAudioOutputCount()
        {
            // The output count follows the same fallback and cast as the input count.
            return mCapabilities == null ? base.GetAudioOutputCount() : (ushort)mCapabilities.NumOutputs;
        }
    }


    class GenericDanteDeviceDriverFactory : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification mDeviceClassification;

        /// <summary>
        /// The parameter is the generic classification, but the field keeps it as the base type
        /// that the property returns.
        /// </summary>
        internal GenericDanteDeviceDriverFactory( GenericDanteDeviceClassification deviceClassification )
        {
            mDeviceClassification = deviceClassification;
        }

        public override DanteDeviceClassification DeviceClassification
        {
            get { return mDeviceClassification; }
        }

        public override Type DeviceType
        {
            get { return typeof (GenericDanteDeviceDriver); }
        }

        protected override DeviceDriverBase CreateDevice( IHostsDevices host,
                                                           ushort indexOnHost )
        {
            // Each call builds a separate driver for the given host and index.
            return new GenericDanteDeviceDriver( host, indexOnHost );
        }
    }
    


  
    sealed class GenericDanteDeviceClassification : DanteDeviceClassification
    {
        /// <summary>
        /// The name must be a constant because the classification attribute on the driver refers to
        /// it.
        /// </summary>
        public const string ClassificationName = "Generic";


        public GenericDanteDeviceClassification()
            : base( ClassificationName )
        {
        }
    }
}
