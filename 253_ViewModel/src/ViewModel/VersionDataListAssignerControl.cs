/*
 * A console-wide assigner control, fixed to the PerConsole regularity at regular 0, that passes
 * every version list it is shown to a shared version cache under one component type; Prepare does
 * nothing.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UIFramework.Assigner.Versioning;
using PRIRORA.ViewModel.Versioning;

namespace ViewModel
{
    /// <summary>
    /// Encapsulates remote version data updates for an individual assigner control
    /// </summary>
    public class VersionDataListAssignerControl : PRIRORA.AssignerLib.AssignerControl
    {
        #region data elements & initialization
        private readonly VersionedComponent _componentType;

        private readonly ConsoleVersionDataCache _dataCache;

        /// <summary>
        /// The optional index goes to the base control, together with the fixed PerConsole
        /// regularity and regular 0.
        /// </summary>
        public VersionDataListAssignerControl(VersionedComponent componentType, string name, ConsoleVersionDataCache dataCache, int index = 0) : base(name, AssignerRegularity.PerConsole, 0, index)
        {
            _componentType = componentType;
            _dataCache = dataCache;
        }
        #endregion data elements & initialization

        #region Event Handlers
        public override void Display(ValueEventArgs e)
        {
            // Event args of any other type are ignored, so only version lists reach the cache.
            if (e is VersionListValueEventArgs versionValueE)
            {
                _dataCache.ProcessReceivedVersions(_componentType, versionValueE.Versions);
            }
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }
        #endregion event handlers
    }
}
