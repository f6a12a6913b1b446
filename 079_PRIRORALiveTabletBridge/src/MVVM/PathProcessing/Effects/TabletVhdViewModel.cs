/*
 * Holds the tablet VHD controls: five value controls with their label displays, a clip switch and
 * an overloadable signal meter. LoadInScope binds them all to named scope controls and gives the
 * meter its SignalOverloadable display type. UpdateMeterValue, called repeatedly by its owner,
 * copies the meter's levels into VhdMeterValue.
 */
using PRIRORA.MeterSlotsLib;
using PRIRORA.LiveTabletBridge.MVVM.MeterLevelVms;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    public class TabletVhdViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public LedSwitchAssignerControlViewModel Clip { get; private set; }

        public RealAssignerControlViewModel Input { get; private set; }
        public RealAssignerControlViewModel Effect { get; private set; }
        public RealAssignerControlViewModel Curve { get; private set; }
        public RealAssignerControlViewModel Order { get; private set; }
        public RealAssignerControlViewModel Output { get; private set; }

        public LabelDisplayViewModel InputDisplay { get; private set; }
        public LabelDisplayViewModel EffectDisplay { get; private set; }
        public LabelDisplayViewModel CurveDisplay { get; private set; }
        public LabelDisplayViewModel OrderDisplay { get; private set; }
        public LabelDisplayViewModel OutputDisplay { get; private set; }

        public TabletOverloadableSignalLevelVm VhdMeter { get; private set; }

        /// <summary>
        /// Starts as 24 zeros so a binding has an array before the first update. After that it
        /// holds whatever the meter returns.
        /// </summary>
        private double[] m_vhdMeterValue = new double[24];
        public double[] VhdMeterValue
        {
            get { return m_vhdMeterValue; }
            private set { m_vhdMeterValue = value; OnPropertyChanged(nameof(VhdMeterValue)); }
        }

        public TabletVhdViewModel()
        {
            AddChildren(Input = new RealAssignerControlViewModel(), Effect = new RealAssignerControlViewModel(), Curve = new RealAssignerControlViewModel(), Order = new RealAssignerControlViewModel(), Output = new RealAssignerControlViewModel(), 
                InputDisplay = new LabelDisplayViewModel(), EffectDisplay = new LabelDisplayViewModel(), CurveDisplay = new LabelDisplayViewModel(), OrderDisplay = new LabelDisplayViewModel(), OutputDisplay = new LabelDisplayViewModel(), Clip = new LedSwitchAssignerControlViewModel());

            // The meter is created separately instead of being passed to AddChildren with the
            // other controls.
            VhdMeter = new TabletOverloadableSignalLevelVm();
        }

		/// <summary>
		/// This method is virtual so a derived view model can add bindings. An override that skips
		/// this call leaves the controls and meter unbound.
		/// </summary>
		public virtual void LoadInScope(AssignerScope assignerScope)
        {
			assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
			{
				{ Input, "Input" },
				{ Effect, "Effect" },
				{ Curve, "Curve" },
				{ Order, "Order" },
				{ Output, "Output" },
				{ InputDisplay, "InputDisplay" },
                { EffectDisplay, "EffectDisplay" },
                { CurveDisplay, "CurveDisplay" },
                { OrderDisplay, "OrderDisplay" },
                { OutputDisplay, "OutputDisplay" },
                { VhdMeter, "InputMeter" },
                { Clip, "Clip" }
            });
			// The meter is bound under the name "InputMeter", not its property name, and its
			// display type is set afterwards.
			VhdMeter.SetMeterDisplayType(MeterDisplayType.SignalOverloadable);

		}

        public void UpdateMeterValue()
        {
            // Raises a change notification on every call, even when the levels are the same.
            VhdMeterValue = VhdMeter.GetMeterLevelsAsDoubleArray();
        }
    }

}
