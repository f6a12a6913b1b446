/*
 * Assigner whose input is forwarded to a section's own gain function as if it had been entered
 * there, and whose prepare data sets the range for that gain.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class EditorDesigner : QueueContext
    {
        public EditorDesigner(string name, AssignerRegularity regularity, int regular, int index,
            AssignerRegularity destRegularity,
            ProcessTree parent, LedColourType baseColour = LedColourType.Off)
            : base(
                name, regularity, regular, index, destRegularity, parent, EnumNames,
                DisplayAs.EnumName,
                null, InputValidity.Editable, OutputValidity.Greyed, baseColour)
        {
        }

        private static readonly string[] EnumNames = {"All", "All to", "All Gains to"};

        /// <summary>
        /// A section without a gain function triggers an assertion failure, and the value is
        /// dropped.
        /// </summary>
        protected override void IncreaseConfig(MenuItemTree section, ValueEventArgs value)
        {
            GenericFunction gain = section.GainFunction;
            if (gain == null)
            {
                PriroraAssert.Fail(
                    $"GainApplyToAllBussesOfTypeAssignerFunction received input but block doesn\'t have Gain for section feeding dest {section.CloneOptions}");
                return;
            }

            gain.GenericAssignerFunction.FakeAssignerInput(value);
        }

        protected override void CollatePrepareData()
        {
            // Existing RealPrepareEventArgs are reused so only the range fields below are
            // overwritten; anything else, including null, is replaced by a new instance.
            if (!(PrepareData is RealPrepareEventArgs prepareData))
            {
                prepareData = new RealPrepareEventArgs();
                PrepareData = prepareData;
            }

            prepareData.TravelMin = -10000;
            prepareData.TravelMax = 10;
            prepareData.ScaledMin = -85;
            // The scaled range ends at the same value as the travel range, 10, but starts at -85
            // instead of -10000.
            prepareData.ScaledMax = prepareData.TravelMax;

            base.CollatePrepareData();
        }
    }
}
