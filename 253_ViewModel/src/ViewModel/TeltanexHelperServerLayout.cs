/*
 * Assigner control with Versions regularity that forwards each version list it displays to a
 * ConsoleVersionDataCache under one fixed component.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.ViewModel.Networking;
using PRIRORA.ViewModel.Versioning;

namespace ViewModel
{
    internal class TeltanexHelperServerLayout : AssignerControl
    {
        #region Instance Variables
        private readonly ConsoleVersionDataCache versionDataCache;
        private readonly VersionedComponent component;
        #endregion Instance Variables

        #region Constructors
        /// <summary>
        /// Passes 0 as the regular number and the optional index to the base; the component and the
        /// cache stay the same for the control's lifetime.
        /// </summary>
        public TeltanexHelperServerLayout(
            VersionedComponent component,
            string name,
            ConsoleVersionDataCache versionDataCache,
            int index = 0)
            : base(name, AssignerRegularity.Versions, 0, index)
        {
            this.component = component;
            this.versionDataCache = versionDataCache;
        }
        #endregion Constructors

        #region AssignerControl (Base Class) Members

        public override void Display(ValueEventArgs e)
        {
            // Only VersionListValueEventArgs are forwarded to ProcessReceivedVersions; any other
            // ValueEventArgs is ignored.
            var versionListValueEventArgs = e as VersionListValueEventArgs;
            if (versionListValueEventArgs != null)
            {
                versionDataCache.ProcessReceivedVersions(component, versionListValueEventArgs.Versions);
            }

        }

        #endregion
        
        /// <summary>
        /// There is no preparation step; all of the work happens in Display.
        /// </summary>
        public override void Prepare(PrepareEventArgs e)
        {
            
        }
     
    }
}
