/*
 * MEF-exported, shared channel-count reporter for Dante expansion MADI resources, created with
 * index 0. Its maximum TDM channel count is the MADI connection channel count of the limiting
 * sample rate.
 */
using PRIRORA.BulkIO;
using System.ComponentModel.Composition;

namespace PRIRORA.DanteBulkIO
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class LdeMaximumAccessibleTdmChannelCountReporter : MaxAccessibleTdmChannelCountReporter
    {
        #region Construction

        /// <summary>
        /// The constructor is private, so only the MEF container can create instances, and the
        /// Shared policy gives one instance per container.
        /// </summary>
        [ImportingConstructor]
        private LdeMaximumAccessibleTdmChannelCountReporter(BulkIO.GenericControl.IProvidesDanteExpansionMadiResources madiResourcesProvider)
            : base(0, madiResourcesProvider)
        {
            this.RefreshMaximumAccessibleTdmChannels();
        }

        #endregion

        protected override void RefreshMaximumAccessibleTdmChannels()
        {
            // The value follows the limiting sample rate only when this refresh runs, not
            // automatically.
            this.MaximumAccessibleTdmChannels = this.GetLimitingSampleRate().MadiConnectionChannelCount();
        }
    }
}
