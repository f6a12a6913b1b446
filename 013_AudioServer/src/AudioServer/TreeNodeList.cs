using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// The solo bus's mute switch (XmlFileInfo's "SoloMute"): off at first, stored with the solo settings in
    /// the showfile. While it is on the solo bus gives no level; a change makes the bus publish its gains again.
    /// </summary>
    internal class TreeNodeList : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;
        private readonly XmlFileInfo soloBus;

        public TreeNodeList(string name, AssignerRegularity regularity, int index, int subIndex, XmlFileInfo soloBus)
            : base(defaultValue, false)
        {
            this.soloBus = soloBus;

            this.SetFunctions(new SwitchGenericAssignerFunction(name, regularity, index, subIndex, StandardLegends.MuteLegends, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Solo), new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            this.soloBus.PublishPlugin();
        }
    }
}
