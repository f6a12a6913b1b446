using System;
using System.Collections.Generic;

using PRIRORA.Effects.ViewModels;
using PRIRORA.NetworkTypes;

using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels
{
    /// <summary>
    /// View model for the Selected Effect Panel for DSP display
    /// </summary>
    public sealed class SelectedEffectViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        #region backing fields
        private IProvidesDspUsageByEffectType perEffectTypeDspUsageProvider;
        private EffectTypeDspUsageViewModel typeDspUsage;
        private FxDisplayViewModel instanceData;
        private LedSwitchAssignerControlViewModel inState;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectedEffectViewModel"/> class.
        /// </summary>
        public SelectedEffectViewModel()
        {
            AddChildren(
                TypeDspUsage = new EffectTypeDspUsageViewModel(),
                InstanceData = new FxDisplayViewModel(), 
                InState = new LedSwitchAssignerControlViewModel());      
          
            InstanceData.RackTypeChanged += InstanceData_RackTypeChanged;
                       
        }

        #region public properties
        /// <summary>
        /// The Effect Dsp Usage
        /// </summary>
        public EffectTypeDspUsageViewModel TypeDspUsage
        {
            get
            {
                return typeDspUsage;
            }
            private set
            {
                typeDspUsage = value;
            }
        }

        /// <summary>
        /// The Selected Effect
        /// </summary>
        public FxDisplayViewModel InstanceData
        {
            get
            {
                return instanceData;
            }
            private set
            {
                instanceData = value;
            }
        }

        /// <summary>
        /// DSP Deallocated Status of the Selected Effect
        /// </summary>
        public LedSwitchAssignerControlViewModel InState
        {
            get
            {
                return inState;
            }
            private set
            {
                inState = value;
            }
        }

        /// <summary>
        /// Gets or sets the per effect type DSP usage provider.
        /// </summary>
        /// <value>
        /// The per effect type DSP usage provider.
        /// </value>
        /// <exception cref="System.InvalidOperationException">PerEffectTypeDspUsageProvider may only be set once</exception>
        public IProvidesDspUsageByEffectType PerEffectTypeDspUsageProvider
        {
            get
            {
                return perEffectTypeDspUsageProvider;
            }
            // The provider may be set only once. Passing null here throws when subscribing to its
            // event. The handler is never removed.
            set
            {
                if (perEffectTypeDspUsageProvider != null)
                {
                    throw new InvalidOperationException("PerEffectTypeDspUsageProvider may only be set once");
                }

                perEffectTypeDspUsageProvider = value;
                perEffectTypeDspUsageProvider.UsageByEffectTypeChanged += PerEffectTypeDspUsageProvider_UsageByEffectTypeChanged;
            }
        }
        #endregion

        #region Event handlers

        private void PerEffectTypeDspUsageProvider_UsageByEffectTypeChanged(object sender, EventArgs e)
        {
            RefreshTypeDspUsageDisplay();
        }

        private void InstanceData_RackTypeChanged(RackEffect rackEffect)
        {
            // The usage display must be refreshed before EffectInstanceRackTypeChanged is raised,
            // so handlers see figures that match the new type.
            RefreshTypeDspUsageDisplay();
            RaiseEffectInstanceRackTypeChangedEvent();
        }

        #endregion

        /// <summary>
        /// Refreshes the type DSP usage display.
        /// </summary>
        private void RefreshTypeDspUsageDisplay()
        {
            // With no provider, or no data received yet, the display is reset to an empty
            // TypeDspUsageData rather than keeping stale figures.
            var data = new EffectsRackTypeDspUsageValueEventArgs.TypeDspUsageData();

            // First, check PerEffectTypeDspUsageProvider
            IProvidesDspUsageByEffectType seProvider = PerEffectTypeDspUsageProvider;
            if (seProvider != null)
            {
                // First, check that the rackEffect has some Event Args (from Dsp)
                EffectsRackTypeDspUsageValueEventArgs seElementValueEventArgs = seProvider.UsageByEffectType;

                if (seElementValueEventArgs != null)
                {
                    // Update the SE Element using data from the Rack Effect
                    // (if RackType is NONE would get an empty data)              
                    data = seElementValueEventArgs.GetData(InstanceData.RackEffectType.RackType);                   
                }
            }
            TypeDspUsage.UpdateFromUsageData(data);
        }

        #region ILoadsInAssignerScope members
        /// <summary>
        /// Loads in scope.
        /// </summary>
        /// <param name="assignerScope">The assigner scope.</param>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // TypeDspUsage is not bound to any control here. It is filled only from the provider's
            // data in RefreshTypeDspUsageDisplay.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { InstanceData, "FxDsp.SelectedFX" },
                    { InState, "SelectedEffect.InState" }
                });
        }
        #endregion

        #region EVENTS
        /// <summary>
        /// The effect instance rack type changed
        /// </summary>
        public event EventHandler EffectInstanceRackTypeChanged;
        #endregion

        /// <summary>
        /// Raises the effect instance rack type changed event.
        /// </summary>
        private void RaiseEffectInstanceRackTypeChangedEvent()
        {
            EventHandler handler = EffectInstanceRackTypeChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
