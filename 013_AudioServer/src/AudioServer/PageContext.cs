using PRIRORA.DisplayUtils;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    /// <summary>
    /// A boolean "Lock" switch generic function which is linked between masters and slaves.
    /// </summary>
    class PageContext : BoolGenericFunction
    {
        /// <summary>
        /// The legends shown for the switch.
        /// </summary>
        private static readonly string[] s_legends = new string[] { "Lock" };

        /// <summary>
        /// Constructor - see base class.
        /// </summary>
        /// <param name="name">The Parameter name.</param>
        /// <param name="regularity">Controls which granularity a display will use to pick up control points - system-wide control points, per-block control points, etc.</param>
        /// <param name="index">Integer to differentiate this GenericAssignerFunction from others of the same granularity.</param>
        /// <param name="talkbackIndex">Controls which granularity talkback commands from the control surface will allocate a hardware control to this AssignerStorageFunction at.</param>
        public PageContext(string name, AssignerRegularity regularity, int index, int talkbackIndex) : base(BoolValueEventArgs.False, false)
        {
            // The switch starts out False. Its value is stored in snapshots under
            // AutoSection.Delay and follows the master through master/slave grouping.
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, index, talkbackIndex, s_legends, this),
                         new SnapshotStorageGenericStorage(this, AutoSection.Delay, null),
                         new LinkToMasterSlaveGenericGrouping(this));
        }


        /// <summary>
        /// Do not update.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}
