/*
 * Two small view models for an EQ options panel, each tying LED switch view models to named
 * controls in an assigner scope. QOptionsViewModel owns a constant-Q switch and a proportional-Q
 * switch and binds them to the "ConstButton" and "PropButton" controls. ScaleRangeOptionViewModel
 * stands for one decibel range, with a single switch bound to a control named after that range. It
 * listens to its switch and raises SwitchStateChanged when the switch turns on, so a parent can
 * react when that range is chosen.
 */
namespace PRIRORA.ViewModel.Effects.EQ
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;

    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UtilsLib;

    public sealed class QOptionsViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private readonly LedSwitchAssignerControlViewModel constantSwitchVm;

        private readonly LedSwitchAssignerControlViewModel proportionalSwitchVm;

        public QOptionsViewModel()
        {
            // Both switches are created here and registered as children in one call, proportional
            // first and then constant; the readonly fields are assigned inside the argument list.
            this.AddChildren(this.proportionalSwitchVm = new LedSwitchAssignerControlViewModel(), this.constantSwitchVm = new LedSwitchAssignerControlViewModel());
        }

        public LedSwitchAssignerControlViewModel ConstantQSwitch
        {
            get
            {
                return this.constantSwitchVm;
            }
        }

        public LedSwitchAssignerControlViewModel ProportionalQSwitch
        {
            get
            {
                return this.proportionalSwitchVm;
            }
        }
        
        /// <summary>
        /// Binds each switch to its control by name; the names in this dictionary must match the
        /// control names that the assigner scope resolves.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                                                    {
                                                        { this.ConstantQSwitch, "ConstButton" },
                                                        { this.ProportionalQSwitch, "PropButton" }
                                                    });
        }
    }

    public sealed class ScaleRangeOptionViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private readonly int m_range;

        private LedSwitchAssignerControlViewModel switchVm;

        public ScaleRangeOptionViewModel(int range)
        {
            this.m_range = range;
            // Assigning through the private Switch setter, not the field, is what subscribes to
            // the switch's PropertyChanged event.
            this.AddChildren(this.Switch = new LedSwitchAssignerControlViewModel());
        }

        public int Range
        {
            get
            {
                return this.m_range;
            }
        }

        public string Legend
        {
            get
            {
                // For a range of 12 this gives "12 dB".
                return this.m_range + " dB";
            }
        }

        public LedSwitchAssignerControlViewModel Switch
        {
            get
            {
                return this.switchVm;
            }

            // The handler is attached once per assignment and never removed, so the switch keeps
            // this option alive for as long as the switch itself lives.
            private set
            {
                this.switchVm = value;
                this.switchVm.PropertyChanged += this.SwitchVmOnPropertyChanged;
            }
        }

        /// <summary>
        /// Only a BoolLedState change that leaves the LED on raises SwitchStateChanged; turning the
        /// switch off raises nothing, so listeners hear only about the option being chosen.
        /// </summary>
        private void SwitchVmOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName != "BoolLedState")
            {
                return;
            }

            var switchAssignerControlViewModel = sender as LedSwitchAssignerControlViewModel;
            Debug.Assert(switchAssignerControlViewModel != null);

            if (switchAssignerControlViewModel.BoolLedState)
            {
                this.InvokeSwitchStateChangedEvent();
            }
        }

        public event EventHandler SwitchStateChanged;

        /// <summary>
        /// The handler is copied to a local first so that an unsubscription between the null check
        /// and the call cannot leave it null.
        /// </summary>
        private void InvokeSwitchStateChangedEvent()
        {
            var handler = this.SwitchStateChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // The control name is built from the range, so a range of 12 binds to "12dBButton".
            this.Switch.BuildAssignerControl(assignerScope, this.Range + "dBButton");
        }
    }
}
