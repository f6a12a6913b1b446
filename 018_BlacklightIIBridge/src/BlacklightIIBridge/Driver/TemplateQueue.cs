namespace BlacklightIIBridge.Driver
{
    using System.ComponentModel.Composition;

    using PRIRORA.BlacklightIIBridge;

    using PRIRORA.UtilsLib.Composition;

    /// <summary>
    /// The bootstrap component that imports the bridge init components.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class TemplateQueue : InitComponentImporter<PRIRORA.BlacklightIIBridge.Driver.IBlacklightBridgeInitComponent>,IServerBootstrapComponent
    {
        /// <summary>Initializes a new instance of the <see cref="TemplateQueue"/> class.</summary>
        internal TemplateQueue()
        {
            // The constructor is internal, so only code in this assembly or MEF composition, which
            // can reach non-public constructors, creates the instance; tracing happens once per
            // construction.
            this.TraceConstruction();
        }

        #region IServerBootstrapComponent

        /// <inheritdoc />
        public void TraceConstruction()
        {
            // This forwards to the shared extension so every bootstrap component logs its
            // construction the same way.
            this.TraceConstructionExtension();
        }

        #endregion
    }
}
