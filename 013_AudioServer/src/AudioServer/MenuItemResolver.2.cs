/*
 * An enum function that selects the RTA band scale, defaulting to third octave. It is wired with
 * an enum assigner using short and long legends, snapshot storage in the owner's AutoSection and
 * master/slave link grouping. Each hardware update logs the current value and calls the owner's
 * IncreaseAspect, which turns the scale into a band count on the DSP.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

        
namespace AudioServer
{
    /// <summary>
    /// RtaScale is an RTA specific GenericAssignerFunction.
    /// Used to select the RTA band scale.
    /// </summary>
    internal class MenuItemResolver : EnumGenericFunction<RtaScale>
    {
        #region Constructors, Class Destructors

        private static readonly EnumValueEventArgs<RtaScale> patternsToChange = new EnumValueEventArgs<RtaScale>(RtaScale.ThirdOctave);
        private static readonly string[] subheadingWithAnd = new[] { "Scle", "Scale" };
        private MenuConverter appName;

        public MenuItemResolver (string caption, int version, AssignerRegularity audioName, int preferences, MenuConverter appName) : base(patternsToChange, null, false)
        {
            SetFunctions(new EnumGenericAssignerFunction<RtaScale>(caption, audioName, version, preferences, subheadingWithAnd, this), 
                            new SnapshotStorageGenericStorage(this, appName.AutoSection), 
                            new LinkToMasterSlaveGenericGrouping(this));

            // UpdateHardware dereferences this owner, so it must be non-null whenever an update
            // runs.
            this.appName = appName;
        }

        #endregion

        protected override void UpdateHardware()
        {
            MenuConverter.rootFont.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "RtaScaleFunction: Update Hardware called with value {0}", CurrentEnumValue.EnumValue);
            appName.IncreaseAspect();
        }
    }
}
