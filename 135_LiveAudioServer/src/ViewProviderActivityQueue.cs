using PRIRORA.Madi.GenericControl;
using PRIRORA.UtilsLib.Platform.Composition;
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
    /// <summary>
    /// Controls the device name, ranges, port/card order and names of MADI port.
    /// </summary>
    [PartCreationPolicy( CreationPolicy.Shared )]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class ViewProviderActivityQueue : DialogSerializerActivityQueue, IServerBootstrapComponent
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="ioController">The IO controller.</param>
        [ImportingConstructor]
        private ViewProviderActivityQueue( GlobalMadiBufferCardsController ioController )
            : base( ioController )
        {
            // Construction is traced so that MEF bootstrap order can be seen in the logs.
            TraceConstruction( );
        }

        /// <summary>
        /// Used for tracing the construction of this component.
        /// </summary>
        public void TraceConstruction( )
        {
            this.TraceConstructionExtension( );
        }
    }
}
