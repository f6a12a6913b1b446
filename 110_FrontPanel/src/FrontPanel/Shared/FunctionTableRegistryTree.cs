/*
 * Enum function front end displayed as a large combo. After the base class validates a value, it
 * hands out-of-range results to an optional linked receiver.
 */
using System.CodeDom;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    public class FunctionTableRegistryTree<T> : ResourceTreeRegistryTree<T> where T : struct
    {
        private readonly BookmarkTokenRegistryTree linkedData;

        public FunctionTableRegistryTree(string urlId, AssignerRegularity urlType, int moduleNo, int channel,
                                    string[] dgIds, ConfigResolverRegistryTree<T> enumAssigner,
                                    BookmarkTokenRegistryTree linkedDataId = null): base(urlId, urlType, moduleNo, channel, dgIds, enumAssigner, DisplayAs.LargeCombo)
        {
            this.linkedData = linkedDataId;
        }

        public override ValueEventArgs ClearDrive(ValueEventArgs origValueEventArgs, ValueEventArgs warnValueEventArgs,
            ValueEventArgs cmdValueEventArgs, out bool valueInRange)
        {
            // The base result is returned unchanged either way. The linked receiver gets it only
            // when valueInRange is false and a receiver was given.
            ValueEventArgs v = base.ClearDrive(origValueEventArgs, warnValueEventArgs, cmdValueEventArgs, out valueInRange);

            if(!valueInRange && this.linkedData != null)
                this.linkedData.UserInput(v);

            return v;
        }
    }
}
