/*
 * Shows the currently selected effect: its instance data, its in-state switch and the DSP usage
 * for its rack effect type. The usage display is refreshed when the instance's rack type changes
 * and when the usage provider reports new data. A rack type change is then passed on through
 * EffectInstanceRackTypeChanged. The provider can be set only once and is read again on every
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects
{
    public sealed class SelectedEffectViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private IProvidesDspUsageByEffectType _perEffectTypeDspUsageProvider;
        private EventHandler _effectInstanceRackTypeChanged;

        public SelectedEffectViewModel()
        {
            AddChildren(TypeDspUsage = new EffectTypeDspUsageViewModel(),
                InstanceData = new FxDisplayViewModel(),
                InState = new LedSwitchAssignerControlViewModel());

            // Subscribed in the constructor so rack type changes are tracked from the start.
            InstanceData.RackTypeChanged += RackEffectTypeChanged;
        }

        public EffectTypeDspUsageViewModel TypeDspUsage { get; private set; }
        public FxDisplayViewModel InstanceData { get; private set; }
        public LedSwitchAssignerControlViewModel InState { get; private set; }

        public IProvidesDspUsageByEffectType PerEffectTypeDspUsageProvider
        {
            get { return _perEffectTypeDspUsageProvider; }
            set
            {
                // Any second assignment throws, so the subscription below is made at most once.
                if (_perEffectTypeDspUsageProvider != null)
                    throw new InvalidOperationException("PerEffectTypeDspUsageProvider may only be set once");
                _perEffectTypeDspUsageProvider = value;
                // Setting the provider does not refresh the usage display; that waits for the next
                // provider notification or rack type change.
                _perEffectTypeDspUsageProvider.UsageByEffectTypeChanged += UsageByEffectTypeChanged;
            }
        }

        private void UsageByEffectTypeChanged(object sender, EventArgs e)
        {
            UpdateTypeUsage();
        }

        private void RackEffectTypeChanged(RackEffect rackType)
        {
            // Usage is refreshed before the event is raised, so handlers already see the updated
            // TypeDspUsage.
            UpdateTypeUsage();
            BroadcastRackEffectTypeChanged();
        }


        private void UpdateTypeUsage()
        {
            // Starts from an empty usage record, so TypeDspUsage is still updated when there is no
            // provider or no usage data.
            var usageData = new EffectsRackTypeDspUsageValueEventArgs.TypeDspUsageData();
            var usageEvent = PerEffectTypeDspUsageProvider;
            if (usageEvent != null)
            {
                var usage = usageEvent.UsageByEffectType;
                if (usage != null)
                {
                    // Usage is looked up by the rack type of the current effect instance.
                    usageData = usage.GetData(InstanceData.RackEffectType.RackType);
                }
            }

            TypeDspUsage.UpdateFromUsageData(usageData);
        }

        private void BroadcastRackEffectTypeChanged()
        {
            var handler = _effectInstanceRackTypeChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Only InstanceData and InState are bound to assigner controls; TypeDspUsage is filled
            // solely by UpdateTypeUsage.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                                    {
                                        { InstanceData, "FxDsp.SelectedFX" },
                                        { InState, "SelectedEffect.InState" }
                                    });
        }

        public event EventHandler EffectInstanceRackTypeChanged
        {
            add
            {
                EventHandler original = _effectInstanceRackTypeChanged;
                EventHandler current;
                do
                {
                    current = original;
                    // Retries until the combined delegate replaces the exact value that was read,
                    // so concurrent subscriptions are not lost.
                    original = Interlocked.CompareExchange(ref _effectInstanceRackTypeChanged, (EventHandler)Delegate.Combine(current, value), current);
                } while (original != current);
            }
            remove
            {
                EventHandler original = _effectInstanceRackTypeChanged;
                EventHandler current;
                do
                {
                    current = original;
                    original = Interlocked.CompareExchange(ref _effectInstanceRackTypeChanged, (EventHandler)Delegate.Remove(current, value), current);
                } while (original != current);
            }
        }
    }
}
