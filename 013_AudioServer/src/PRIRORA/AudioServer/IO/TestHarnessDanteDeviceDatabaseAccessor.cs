/*
 * Bootstrap component exported through MEF under the IServerBootstrapComponent contract. Its
 * private constructor creates a BuilderToken for the console-regularity function
 * IndexOnHostFromIoDeviceName, with Boolean units and connected input and output.
 */
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.IO
{
    /// <summary>
    /// Bootstrap component that creates the "IndexOnHostFromIoDeviceName" function.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    public class TestHarnessDanteDeviceDatabaseAccessor : ServerBootstrapComponent
    {
        /// <summary>
        /// MEF can build parts through a private parameterless constructor, so no other code has to
        /// create this type.
        /// </summary>
        private TestHarnessDanteDeviceDatabaseAccessor()
        {
            // The new instance is not stored; this constructor keeps no reference to it.
            new global::AudioServer.BuilderToken("IndexOnHostFromIoDeviceName",
                                                AssignerRegularity.Console, 0, 0, DisplayAs.GenericFromToWords,
                                                null, InputValidity.Connected, OutputValidity.Connected,
                                                DisplayUnits.Boolean, LedColourType.Off, true);
        }
    }
}
