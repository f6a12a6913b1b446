/*
 * A shared server bootstrap component whose base class is parameterised on
 * IDanteRoutingInitComponent, the interface the other routing init parts here export. Its private
 * importing constructor does nothing but trace construction through the TraceConstructionExtension
 * extension method.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteRouting;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.DanteRouting
{
    [Export(typeof (IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class StreamListOutlineAttribute : InitComponentImporter<IDanteRoutingInitComponent>,
        IServerBootstrapComponent
    {
        #region Constructors

        [ImportingConstructor]
        private StreamListOutlineAttribute()
        {
            TraceConstruction();
        }

        #endregion Constructors
        
        #region Public Methods

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
        
        #endregion Public Methods
    }
}
