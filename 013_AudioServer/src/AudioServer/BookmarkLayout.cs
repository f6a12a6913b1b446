/*
 * Makes one selectable eq type for one band, as a member of an intercancelling set of switches.
 * The constructor wires a switch assigner labelled from the QueueStream's legends, snapshot
 * storage and linked grouping. When isDefault is true it also registers itself as the set's
 * default. Once selected, UpdateHardware hands the stored band index and eq type to the owning
 * Solution's CopyForm.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;


namespace AudioServer
{
    /// <summary>
    /// An intercancelling boolean generic function that selects an eq type when set.
    /// </summary>
    internal class BookmarkLayout:IntercancellingBoolGenericFunction
    {
        private readonly Solution owner;
        private readonly QueueStream eqType;
        private readonly int bandIndex;

        public BookmarkLayout(string name,    
                                 AssignerRegularity regularity, 
                                 int regular, 
                                 int index,         
                                 bool isDefault, 
                                 QueueStream type, 
                                 Solution processor,
                                 IntercancelSet set)
            : base(set, new BoolValueEventArgs(isDefault))
        {
            // type.RegisterTreeNode supplies the switch legends, short name first and full name
            // second.
            SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular, index, type.RegisterTreeNode, this),
                new SnapshotStorageGenericStorage(this, processor.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
            // isDefault both sets the initial value passed to the base and registers this switch
            // as the set's default.
            if (isDefault)
            {
                set.SetDefaultFunction(this);
            }
            owner = processor;
            eqType = type;
            // The assigner gets the raw index, but CopyForm gets it minus one: index 1 becomes
            // band 0 and index 4 becomes band 3.
            bandIndex = index - 1;
        }

        #region Override of GenericFunction

        protected override void UpdateHardware()
        {
            // When the value is false nothing is sent to the owner, so only the switch that is
            // turned on calls CopyForm.
            if (CurrentBoolValue.BoolValue)
            {
                owner.CopyForm(bandIndex,eqType);
            }
        }

        #endregion
    }
}
