/*
 * Exposes the ambisonic output component ordering as an enum setting that starts at Web. It is
 * assigned through a radio group using the labels in activeLock, stored in snapshots through the
 * settings object's ResolveDeployment and linkable in master/slave groups.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class DeploymentList : EnumGenericFunction<AmbisonicsComponentOrdering>
    {
        internal static readonly string[] activeLock = { "Ord", "Out Order", "Output Order" };

        public static readonly EnumValueEventArgs<AmbisonicsComponentOrdering> outputPosition =
            new EnumValueEventArgs<AmbisonicsComponentOrdering>(AmbisonicsComponentOrdering.Web);
        private readonly XmlFileSettings urlToken;

        public DeploymentList(string captionID, AssignerRegularity firstAddress, int rootLog, int namesMap, XmlFileSettings lastTimer)
            : base(outputPosition)
        {
            urlToken = lastTimer;
            SetFunctions(
                new EnumGenericAssignerFunction<AmbisonicsComponentOrdering>(captionID, firstAddress, rootLog, namesMap, activeLock, this, DisplayAs.RadioGroup), 
                new SnapshotStorageGenericStorage(this, urlToken.ResolveDeployment), 
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Changes reach hardware only through the shared settings object's JoinCondition.
        /// </summary>
        protected override void UpdateHardware()
        {
            urlToken.JoinCondition();
        }
    }
}
