/*
 * Supplies a shared, exported list of three routing group names: the local host's grouping name,
 * the device manager's default grouping name, and "Configured Network IO". The names are read
 * once, when the single instance is built.
 */
namespace LiveAudioServer
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using PRIRORA.BulkIO;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine.ClientServices.Querying;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Platform.Composition;

    [Export(typeof(ISpecifiesGroupNames))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class RoutingGroupNamesProvider : ISpecifiesGroupNames
    {
        private readonly string[] groupNames;

        private RoutingGroupNamesProvider()
        {
            // The names are captured at construction, so a local host provider must already be
            // registered, and later changes to it are not reflected.
            this.groupNames = new string[]
                               {
                                   Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.HostGroupingId.GroupName,
                                   DeviceManager.DefaultGroupingId.GroupName,
                                   "Configured Network IO"
                               };
        }

        /// <summary>
        /// Returns the stored array itself, in the fixed order set above.
        /// </summary>
        IEnumerable<string> ISpecifiesGroupNames.GroupNames => this.groupNames;
    }
}
