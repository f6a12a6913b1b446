/*
 * Solo in place enable switch. It is a bool function that starts false, kept in the showfile under
 * the Solo project type, and not grouped. Each hardware update makes its ComponentSet refresh
 * every child and recompute the mute-master state. That state is on only while this switch is on
 * and some child is soloed.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class StoreManager : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;

        private readonly ComponentSet windowInstance;

        public StoreManager(string nameToken,
                                AssignerRegularity reasonCount,
                                int syncObjectLength,
                                int activeKeywords,
                                ComponentSet activeNames)
            : base(windowCount, false)
        {
            SwitchGenericAssignerFunction catCodec;
            this.SetFunctions(
                catCodec=new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, new[] { "SIP", "SIP Enable" }, this),
                new ClearOnlyShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Solo),
                new NoGenericGrouping(this));
            // Only the first LED state is set. It fast flashes when the SoloInPlaceFlashes option
            // is on and is steady on otherwise.
            catCodec.SetLedStates(queryInstance, null, null);

            this.windowInstance = activeNames;
        }

        /// <summary>
        /// Being static, the field is set when the type initialises, before any instance
        /// constructor runs, even though it is declared below the constructor.
        /// </summary>
        private static readonly SwitchGenericAssignerFunction.LedValue queryInstance = new SwitchGenericAssignerFunction.LedValue(
            Options.Options.SoloInPlaceFlashes ?
                LedStatus.FastFlash : LedStatus.On, LedColourType.Black, LedColourType.Black);

        protected override void UpdateHardware()
        {
            this.windowInstance.ResolveControl();
        }
    }
}
