/*
 * Composition exports this as one shared bootstrap component built on the base class around the
 * global MADI buffer-card controller. Construction only records a construction trace.
 */
namespace LiveAudioServer
{
    using System.ComponentModel.Composition;

    using PRIRORA.Madi.GenericControl;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib.Platform.Composition;

    /// <summary>
    /// Responsible for creating Live MADI port Rehearse Mode client
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    sealed class ClientManagerDriveConverter : CommandSerializerDriveConverter, IServerBootstrapComponent
    {
        /// <summary>
        /// The composition container supplies the controller when it creates the single shared
        /// instance.
        /// </summary>
        [ImportingConstructor]
        ClientManagerDriveConverter(GlobalMadiBufferCardsController ioController)
            : base(ioController)
        {
            this.TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
