/*
 * Exposes an on/off value that drives a DriveQueue resource. The constructor attaches a switch
 * assigner, a Misc showfile storage helper and no grouping, and each UpdateHardware call enables
 * or disables the resource from CurrentBoolValue.
 */
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    class AssistantList : BoolGenericFunction
    {
        /// <summary>
        /// Shared by every instance. Each pattern has one placeholder, and each constructor asks
        /// the cache for the legends of its own regular.
        /// </summary>
        static readonly FormattedLegendCache legendCache = new FormattedLegendCache(new string[] { "TB{0}", "TB {0}", "TB Group {0} IN" });
        readonly DriveQueue resource;

        public AssistantList(string name, AssignerRegularity regularity, int regular, int functionId, DriveQueue resource)
            : base(BoolValueEventArgs.False, false)
        {
            this.resource = resource;
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, functionId,
                                                           legendCache.GetLegends(regular), this),
                         new ClearOnlyShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                         new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            resource.EnableResource(CurrentBoolValue.BoolValue);
        }
    }
}
