/*
 * MEF-exported shared bootstrap component that imports and holds the IDanteRoutingInitComponent
 * parts through its InitComponentImporter base. It traces its own construction.
 */
using System.ComponentModel.Composition;
using PRIRORA.Severity;
using PRIRORA.DanteRouting;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.DanteRouting
{
    /// <remarks>
    ///     Initializer component responsible for holding and configuring other initializer components.
    /// </remarks>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IServerBootstrapComponent))]
    internal sealed class ControlService : InitComponentImporter<IDanteRoutingInitComponent>,
                                           IServerBootstrapComponent
    {
        #region Constructors

        [ImportingConstructor]
        private ControlService()
        {
            TraceConstruction();
        }

        #endregion

        #region IServerBootstrapComponent Implementations

        public void TraceConstruction()
        {
            // The construction tracing is delegated to the shared extension method.
            this.TraceConstructionExtension();
        }

        #endregion
    }
}
