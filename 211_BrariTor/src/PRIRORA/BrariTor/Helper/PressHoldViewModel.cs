/*
 * Groups three assigner controls (a press switch, a hold switch and a status LED) as children of
 * one container. It copies each switch's long-function legend into a property of its own, so
 * bindings on this object see changes. The constructor subscribes to both switches' change events.
 * LoadInScope then hands all three controls to an assigner scope under fixed name keys.
 */
using System.Collections.Generic;
using System.ComponentModel;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace PRIRORA.BrariTor.Helper
{
	public class PressHoldViewModel : ContainerViewModel, ILoadsInAssignerScope
	{
		readonly LedSwitchAssignerControlViewModel press;
		readonly LedSwitchAssignerControlViewModel hold;
		readonly LedAssignerControlViewModel status;
		string longPressLegend = "";
		string longHoldLegend = "";

		public PressHoldViewModel() : this(
				new LedSwitchAssignerControlViewModel(),
				new LedSwitchAssignerControlViewModel(),
				new LedAssignerControlViewModel())
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PRIRORA.BrariTor.Helper.PressHoldViewModel"/> class.
		/// </summary>
		/// <param name="press">Press view model.</param>
		/// <param name="hold">Hold view model.</param>
		/// <param name="status">Status view model.</param>
		public PressHoldViewModel(LedSwitchAssignerControlViewModel press, LedSwitchAssignerControlViewModel hold, LedAssignerControlViewModel status)
		{
			// Each field is set inside the argument list, so the children are added in press,
			// hold, status order and the fields are ready before the subscriptions below.
			AddChildren(this.press = press, this.hold = hold, this.status = status);

			this.press.PropertyChanged += PressPropertyChanged;
			this.hold.PropertyChanged += HoldPropertyChanged;
		}

		void PressPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Other property names are ignored. Only a legend change is copied, and the setter
			// then raises LongPressLegend's own notification.
			if (e.PropertyName == "LongFunctionLegend")
			{
				LongPressLegend = press.LongFunctionLegend;
			}
		}

		void HoldPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "LongFunctionLegend")
			{
				LongHoldLegend = hold.LongFunctionLegend;
			}
		}

		public LedSwitchAssignerControlViewModel PressViewModel
		{
			get { return press; }
		}

		public LedSwitchAssignerControlViewModel HoldViewModel
		{
			get { return hold; }
		}

		public LedAssignerControlViewModel StatusViewModel
		{
			get { return status; }
		}

		/// <summary>
		/// Gets or sets the long press legend.
		/// </summary>
		/// <value>The long press legend.</value>
		public string LongPressLegend
		{
			get { return longPressLegend; }
			set
			{
				// The setter calls OnPropertyChanged without comparing against the old value.
				longPressLegend = value;
				OnPropertyChanged("LongPressLegend");
			}
		}

		/// <summary>
		/// Gets or sets the long hold legend.
		/// </summary>
		/// <value>The long hold legend.</value>
		public string LongHoldLegend
		{
			get { return longHoldLegend; }
			set
			{
				longHoldLegend = value;
				OnPropertyChanged("LongHoldLegend");
			}
		}

		public void LoadInScope(AssignerScope assignerScope)
		{
			// Each call builds a new dictionary that pairs each control with the name string the
			// scope uses for it.
			assignerScope.BuildAssignerControls(
				new Dictionary<IBuildsAssignerControl, string>
				{
					{ PressViewModel, "PressButton" },
					{ HoldViewModel, "PressHoldButton" },
					{ StatusViewModel, "StatusLed" }
				});
		}
	}
}
