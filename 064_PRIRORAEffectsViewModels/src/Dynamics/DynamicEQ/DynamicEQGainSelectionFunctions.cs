using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Effects.ViewModels.Dynamics.DynamicEQ
{
    /// <summary>
    /// Builds, for each regular, the gain-selection switches of every band and keeps only one of
    /// them lit per regular.
    /// </summary>
    public class DynamicEQGainSelectionFunctions
    {
        private const AssignerRegularity Regularity = AssignerRegularity.PerRackSlot;
        private readonly Dictionary<int, List<EventSwitchAssignerFunction>> functionsByRegular = new Dictionary<int, List<EventSwitchAssignerFunction>>();

        public DynamicEQGainSelectionFunctions(EffectsRackType type)
        {
            // Rack type FC gives 2 bands, F gives 4, any other type gives 1; each band adds two
            // functions, so F has 8 per regular.
            int count;
            switch (type)
            {
                case EffectsRackType.DynamicEQ2: count = 2; break;
                case EffectsRackType.DynamicEQ: count = 4; break;
                default: count = 1; break;
            }
            int bandCount = count;

            foreach (int regular in AssignerRegularityHelper.AllRegulars(Regularity))
            {
                var functions = new List<EventSwitchAssignerFunction>();
                for (int band = 1; band <= bandCount; ++band)
                {
                    // Names look like "EffectsRackTypeF.Band3.SelectStaticGain" with short legend
                    // "SG3"; the gain switch uses "GR3".
                    functions.Add(new EventSwitchAssignerFunction(type.ToString() + ".Band" + band.ToString() + ".SelectStaticGain",
                        Regularity, regular, 0, new[] { "SG" + band.ToString() }, OnSwitchChange, LedStatus.FastFlash));
                    functions.Add(new EventSwitchAssignerFunction(type.ToString() + ".Band" + band.ToString() + ".SelectGain",
                        Regularity, regular, 0, new[] { "GR" + band.ToString() }, OnSwitchChange, LedStatus.FastFlash));
                }
                // Each regular gets its own list, so one regular's switches never turn off
                // another's.
                functionsByRegular.Add(regular, functions);
            }
        }

        /// <summary>
        /// Handles both push kinds for every switch built above; a release changes no LED, so the
        /// pressed switch stays lit. A function whose regular has no list is ignored.
        /// </summary>
        private void OnSwitchChange(EventSwitchAssignerFunction function, SwitchValueEventArgs args)
        {
            // only want to allow a single switch of each Regular type to be selected
            if (functionsByRegular.TryGetValue(function.Regular, out var functions))
            {
                if (args.SwitchValue == SwitchEventType.Press || args.SwitchValue == SwitchEventType.On)
                {
                    // switch state has changed to on - make
                    // sure all others are off
                    foreach (var other in functions)
                    {
                        // Lights the pressed switch and turns off every other in its regular,
                        // which keeps a single lit switch per group.
                        other.SendToDisplays(other == function ? LedValueEventArgs.On : LedValueEventArgs.Off);
                    }
                }
            }
        }
    }
}
