using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
    /// <summary>
    /// Creates an instance of <see cref="NodeLayoutDatabaseEditor"/> at application startup.
    /// </summary>
    [System.ComponentModel.Composition.Export( typeof( IServerBootstrapComponent ) )]
    internal sealed class UsagePublishersStartup : InitComponentImporter<NodeLayoutDatabaseEditor>, IServerBootstrapComponent
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        [System.ComponentModel.Composition.ImportingConstructor]
        private UsagePublishersStartup()
        {
            // Construction alone does the work: importing the editors builds every usage publisher
            // at startup.
            TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
