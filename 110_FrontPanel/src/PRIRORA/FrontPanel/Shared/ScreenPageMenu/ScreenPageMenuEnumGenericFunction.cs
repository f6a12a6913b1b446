using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Shared.ScreenPageMenu
{
    /// <summary>
    /// One level of the screen page menu: an enum function whose value is the page chosen on that
    /// level. Its allowed pages start as every member of the enum; adding or removing pages limits the
    /// values it takes (a value no longer allowed falls back to the default) and raises
    /// AllowedChangedEvent with the new set. A chosen value goes to the menu's model first.
    /// </summary>
    public class ScreenPageMenuEnumGenericFunction<TEnum> : EnumGenericFunction<TEnum> where TEnum : struct, Enum
    {
        private readonly ScreenPageMenuSetup model;
        private readonly HashSet<TEnum> allowedValues;

        public event EventHandler<EnumHashSetEventArgs<TEnum>> AllowedChangedEvent;

        public ScreenPageMenuEnumGenericFunction(string name, AssignerRegularity regularity, string[] primaryText, TEnum defaultValue, ScreenPageMenuSetup model)
            : base(EnumValueEventArgs<TEnum>.GetEnumValueEventArgs(defaultValue), Enum.GetValues(typeof(TEnum)).Cast<TEnum>())
        {
            this.model = model;
            allowedValues = new HashSet<TEnum>(Enum.GetValues(typeof(TEnum)).Cast<TEnum>());
            SetFunctions(
                new EnumGenericAssignerFunction<TEnum>(name, regularity, 0, 0, primaryText, this),
                new NoGenericStorage(this),
                new NoGenericGrouping(this)
            );
        }

        public void AddAllowedEnumValues(IEnumerable<TEnum> values)
        {
            ChangeAllowedValues(values, true);
        }

        public void RemoveAllowedEnumValues(IEnumerable<TEnum> values)
        {
            ChangeAllowedValues(values, false);
        }

        public void SetFunctionDisabled(bool disabled)
        {
            GenericAssignerFunction.SetEnable(disabled ? FunctionEnableState.Disabled : FunctionEnableState.Enabled);
        }

        public override void SetValue(ValueEventArgs desiredDisplayVal, bool dontIgnoreOnRecallThread = false,
            FunctionNewValueOrigin valueOrigin = FunctionNewValueOrigin.Unknown)
        {
            if (model == null || model.UserInput(desiredDisplayVal))
            {
                base.SetValue(desiredDisplayVal, dontIgnoreOnRecallThread, valueOrigin);
            }
        }

        private void ChangeAllowedValues(IEnumerable<TEnum> values, bool allow)
        {
            var changed = false;
            foreach (var value in values)
            {
                changed |= allow ? allowedValues.Add(value) : allowedValues.Remove(value);
            }

            if (changed)
            {
                UpdateValidEnumEntries(allowedValues.ToArray());
                AllowedChangedEvent?.Invoke(this, new EnumHashSetEventArgs<TEnum>(new HashSet<TEnum>(allowedValues)));
            }
        }

        protected override void UpdateHardware()
        {
        }
    }
}
