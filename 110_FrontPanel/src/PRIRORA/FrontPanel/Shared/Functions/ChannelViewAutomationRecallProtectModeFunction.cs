/*
 * Provides a boolean Recall Protect switch that starts false, uses clear-only show-file storage as
 * a Misc item with no grouping, and gives its assigner function a blue base colour.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace PRIRORA.FrontPanel.Shared.Functions
{
    public class ChannelViewAutomationRecallProtectModeFunction : BoolGenericFunction
    {
        /// <summary>
        /// Starting value handed to the base constructor; it holds False.
        /// </summary>
        private static readonly BoolValueEventArgs on = BoolValueEventArgs.False;

        public ChannelViewAutomationRecallProtectModeFunction(
            string name,
            AssignerRegularity regularity,
            int regular,
            int index) : base(on)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular, index, new[] {"RecP", "Recall Protect"}, this),
                new ClearOnlyShowfileStorageGenericStorage(
                    this,
                    GenericStorageProjectItemType.Misc),
                new NoGenericGrouping(this));

            GenericAssignerFunction.SetBaseColour(LedColourType.Blue);
        }

        protected override void UpdateHardware()
        {
        }
    }
}
