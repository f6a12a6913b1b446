/*
 * An assigner control that keeps the most recent per-effect-type DSP usage arguments it receives
 * through Display. It raises UsageByEffectTypeChanged each time they are replaced, so consumers
 * read UsageByEffectType when the event fires.
 */
using System;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Effects.ViewModels
{
    public sealed class PerEffectTypeDspUsageAssignerControl : AssignerControl, IProvidesDspUsageByEffectType
    {
        #region Backing Fields
        private EffectsRackTypeDspUsageValueEventArgs usageByEffectType;
        #endregion

        public PerEffectTypeDspUsageAssignerControl(ControlId controlId)
            : base(controlId)
        {
        }

        #region Public Properties
        public EffectsRackTypeDspUsageValueEventArgs UsageByEffectType
        {
            get
            {
                return usageByEffectType;
            }
            // The setter always raises the change event, even when the value is the same or null.
            private set
            {
                usageByEffectType = value;
                OnUsageByEffectTypeChanged();
            }
        }

        public override void Prepare(PrepareEventArgs e)
        {
            // no NOTIFY on a value-item
        }

        public override void Display(ValueEventArgs e)
        {
            // An argument of any other type becomes null through the as cast, which clears the
            // stored usage and still raises the event.
            UsageByEffectType = e as EffectsRackTypeDspUsageValueEventArgs;
        }

        #endregion

        #region IProvidesDspUsageByEffectType Members

        public event EventHandler UsageByEffectTypeChanged;

        #endregion

        #region Private Methods

        private void OnUsageByEffectTypeChanged()
        {
            // Copying the delegate to a local guards against the last handler detaching between
            // the check and the call.
            EventHandler handler = UsageByEffectTypeChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
