/*
 * Makes the expansion's bootstrap component available through MEF as an IServerBootstrapComponent,
 * and has it trace its own construction as soon as it is created.
 */
using System.ComponentModel.Composition;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveDanteExpansion.Driver
{
    /// <summary>
    /// Primary initialisation component for the Live Dante Expansion.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class LiveDanteExpansionBootstrapComponent : InitComponentImporter<ILiveDanteExpansionInitComponent>, IServerBootstrapComponent
    {
        /// <summary>
        /// The constructor is private, so only MEF, guided by this attribute, creates the instance;
        /// other code cannot call new on it.
        /// </summary>
        [ImportingConstructor]
        private LiveDanteExpansionBootstrapComponent()
        {
            this.TraceConstruction();
        }
        
        #region IServerBootstrapComponent Members

        public void TraceConstruction()
        {
            ServerBootstrapComponentExtensions.TraceConstructionExtension(this);
        }

        #endregion
    }
}
