/*
 * A boolean switch function, defaulting to false, whose constructor wires a switch assigner with
 * two legends, snapshot storage in the owning block's AutoSection and master/slave link grouping.
 * Its hardware update is empty; the owning block reads the current value itself when signal
 * presence changes.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Bypass switch for a signal detector processing block.
    /// </summary>
    internal class AspectFactory : BoolGenericFunction
    {
        #region Constructors, Class Destructors

        /// <summary>
        /// Short and long legend variants for the switch.
        /// </summary>
        private static readonly string[] bypassLegends = new[] { "Byps", "Bypass" };
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;

        public AspectFactory(string caption, AssignerRegularity audioName, int version, int preferences, EditorSite appName) : base(defaultValue, false)
        {
            SetFunctions(new SwitchGenericAssignerFunction(caption, audioName, version, preferences, bypassLegends, this),
                         new SnapshotStorageGenericStorage(this, appName.AutoSection),
                         new LinkToMasterSlaveGenericGrouping(this));
        }

        #endregion

        protected override void UpdateHardware()
        {
        }
    }
}
