/*
 * Implements a generic Dante device driver whose audio input and output counts come from the
 * capabilities in its pre-integration settings. ApplyPreIntegrationSettings stores those
 * capabilities, and both count getters read them. Until some have been stored, the getters fall
 * back to the base class counts. The driver accepts every browsed device as compatible.
 */
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace GenericDanteDevice
{
    [DeviceClassification( FormResolverEditorSerializer.caption, false )]
    [ DeviceSpecification( 512, 512, 0, 0, 0, 0 )]
    internal sealed class ConfigTableEditorSerializer : DanteDeviceDriver
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource( "GenericDanteDevice" ); //singleton

        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource( "GenericDanteDevice(info)",
                                                    SourceLevels.Information ); //to be used at points that functionality can be traced.

        public ConfigTableEditorSerializer( IHostsDevices parentUri, ushort indexOnHost )
                                                 : base( parentUri, indexOnHost )
        {
            PriroraAssert.Assert( parentUri != null );
        }

        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        public override SeverityTraceSource InfoTrace
        {
            get { return infoTrace; }
        }


        protected override void ApplyPreIntegrationSettings( DeviceSettings deviceSettings )
        {
            base.ApplyPreIntegrationSettings( deviceSettings );

            // Settings that do not implement IHasCapabilities leave any capabilities stored
            // earlier in place, so the counts keep their earlier source.
            var settings = deviceSettings as IHasCapabilities;
            if ( settings != null )
            {
                nextName = settings.Capabilities;
            }
        }

        protected override bool IsCompatibleWithBrowsedDevice( BrowsedDeviceProperties browsedDeviceProperties )
        {
            // Returns true for every browsed device, so none of its properties are checked.
            return true;
        }

        protected override ushort GetAudioInputCount()
        {
            // Null until settings with capabilities have been applied, so a count read before
            // ApplyPreIntegrationSettings runs comes from the base class.
            if ( nextName == null )
            {
                return base.GetAudioInputCount();
            }
            return ( ushort )nextName.NumInputs;
        }

        protected override ushort GetAudioOutputCount()
        {
            if ( nextName == null )
            {
                return base.GetAudioOutputCount();
            }
            return ( ushort )nextName.NumOutputs;
        }


        private const ushort maxAudioRouteCount = 512;
        /// <summary>
        /// Holds the capabilities from the last applied settings that had them, and both count
        /// getters read it.
        /// </summary>
        private Capabilities nextName;
    }
}
