/*
 * A pan-related on/off setting that starts false and is wired into the assigner, snapshot and
 * master/slave linking frameworks through SetFunctions. Its legends come from a shared formatted
 * cache. When the base class calls UpdateHardware, nothing is written directly; the owning
 * DirectoryContext is asked to act for the target regularity through ClearMethod.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class AssemblyToken : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;
        private readonly DirectoryContext owner;
        private readonly AssignerRegularity targetRegularity;

        /// <summary>
        /// One cache serves every instance. The third template carries a {0} slot, and GetLegends
        /// is given the legendName passed to each constructor.
        /// </summary>
        private static readonly FormattedLegendCache legends = new FormattedLegendCache(new[] { "Pan", "Local Pan", "{0} Local Pan" });

        public AssemblyToken(string name, AssignerRegularity regularity, int regular,
            int index, AssignerRegularity target,
            string legendName, DirectoryContext block, AutoSection autoSection)
            : base(defaultValue, false)
        {
            targetRegularity = target;
            owner = block;

            // Each of the three parts is given this instance, so switch presses, snapshot recall
            // and linked grouping all act on the same boolean value.
            SetFunctions
            (
                new SwitchGenericAssignerFunction(name, regularity, regular, index,
                    legends.GetLegends(legendName), this),
                new SnapshotStorageGenericStorage(this, autoSection),
                new LinkToMasterSlaveGenericGrouping(this)
            );
        }

        /// <summary>
        /// The target regularity stored at construction is what is passed to the owner, not this
        /// function's own regularity.
        /// </summary>
        protected override void UpdateHardware()
        {
            owner.ClearMethod(targetRegularity);
        }
    }
}
