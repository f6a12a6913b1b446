/*
 * A real-valued control limited to 0–100 with a default of 50. It is shown as a percentage knob
 * and wired with offset snapshot storage in the owner's AutoSection and offset-relative link
 * grouping. Each hardware update is forwarded to the owning converter's CleanCommand.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Reverb size control, ranging from 0 to 100.
    /// </summary>
    internal class CommandManager : RealGenericFunction
    {
        #region Constructors, Class Destructors

        /// <summary>
        /// Midpoint of the 0–100 range given to the base constructor.
        /// </summary>
        private static readonly RealValueEventArgs defaultSize = new RealValueEventArgs(50d);
        private TreeNodeConverter owner;

        public CommandManager(string caption, int version, AssignerRegularity audioName, int preferences, TreeNodeConverter appName)
            : base(defaultSize, 0d, 100d, double.NaN, double.NaN, false)
        {
            // Stored for UpdateHardware, which passes every change to this owner, so it must not
            // be null.
            owner = appName;
            SetFunctions(new KnobGenericAssignerFunction(caption, audioName, version, preferences, DisplayAs.Percent, StandardLegends.ReverbSizeLegends, this, false, default(ScaleType), double.NaN, double.NaN, 1d, DisplayUnits.Percent, default(KnobGenericAssignerFunction.LinkBehaviour), false, false, 1d),
                         new OffsetRealSnapshotStorageGenericStorage(this, appName.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }

        #endregion

        protected override void UpdateHardware()
        {
            owner.CleanCommand();
        }
    }
}
