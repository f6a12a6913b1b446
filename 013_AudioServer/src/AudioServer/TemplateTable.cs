/*
 * A boolean function shown on a switch with mute legends. It is stored in the site's auto section
 * and grouped with bool-relative master/slave linkage. The constructor sets the switch's LED
 * states, and ReplaceActivity later changes only the second LED value. Hardware updates go through
 * the owning site.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class TemplateTable : BoolGenericFunction
    {
        /// <summary>
        /// Passed to the switch assigner as its legends.
        /// </summary>
        private static readonly string[] legends = { "Mute", "Out Mute", "Output Mute" };
        private readonly DeploymentSite owner;
        private readonly SwitchGenericAssignerFunction switchFunction;
        /// <summary>
        /// Used only in the constructor, as the first LED value.
        /// </summary>
        private static readonly SwitchGenericAssignerFunction.LedValue greenOnLed = new SwitchGenericAssignerFunction.LedValue(LedStatus.On, LedColourType.Green, LedColourType.NotSet);
        /// <summary>
        /// The next three public LED values are on-states differing only in colour: yellow, red and
        /// not set. Callers pass one of them to ReplaceActivity.
        /// </summary>
        public static readonly SwitchGenericAssignerFunction.LedValue queryHandleAndreasonCount = new SwitchGenericAssignerFunction.LedValue(LedStatus.On, LedColourType.Yellow, LedColourType.NotSet);
        public static readonly SwitchGenericAssignerFunction.LedValue filterAvailableAndreasonCount = new SwitchGenericAssignerFunction.LedValue(LedStatus.On, LedColourType.Red, LedColourType.NotSet);
        public static readonly SwitchGenericAssignerFunction.LedValue currentOutputAndreasonCount = new SwitchGenericAssignerFunction.LedValue(LedStatus.On, LedColourType.NotSet, LedColourType.NotSet);


        public TemplateTable(string name, AssignerRegularity regularity, int firstIndex, int secondIndex, BoolValueEventArgs initialValue, DeploymentSite site)
            : base(initialValue, false)
        {
            // The assignment inside the argument list keeps a reference to the switch, so LED
            // states can be changed after construction.
            SetFunctions( switchFunction = new SwitchGenericAssignerFunction ( name
                                                                           , regularity
                                                                           , firstIndex
                                                                           , secondIndex
                                                                           , legends
                                                                           , this )
                       , new SnapshotStorageGenericStorage ( this , site.AutoSection )
                       , new BoolRelativeMasterSlaveGenericGrouping ( this ) ) ;
            // Must run after SetFunctions, because `switchFunction` is only assigned inside that
            // call.
            switchFunction.SetLedStates(greenOnLed, currentOutputAndreasonCount, null);
            owner = site;
        }

        /// <summary>
        /// The site does the hardware work; this function holds no hardware state of its own.
        /// </summary>
        protected override void UpdateHardware()
        {
            owner.JoinEmulator();
        }

        /// <summary>
        /// Only the second LED argument carries a value here, with null in the other two positions,
        /// unlike the constructor's call, which also sets the first.
        /// </summary>
        public void ReplaceActivity( SwitchGenericAssignerFunction.LedValue ledValue )
        {
            switchFunction.SetLedStates(null, ledValue, null);
        }

    }
}
