/*
 * Represents one selectable scale range in dB as a single LED switch view model registered as the
 * container's only child. Changes to the switch's BoolLedState are turned into a
 * SwitchStateChanged event, raised only when the switch turns on. The range value is formatted
 * once for display and once for the control key: a range of 12 gives the legend "12 dB" and the
 * key "12dBButton".
 */
using PRIRORA.UIFramework.Assigner;
using System;
using System.ComponentModel;

namespace PRIRORA.Effects.ViewModels.EQ
{
	public sealed class ScaleRangeOptionViewModel : ContainerViewModel, ILoadsInAssignerScope
	{
		public ScaleRangeOptionViewModel(int range)
		{
            this.range = range;
			base.AddChildren(new LedSwitchAssignerControlViewModel[]
			{
				this.Switch = new LedSwitchAssignerControlViewModel()
			});
		}

        private readonly int range;

		public int Range
		{
			get
			{
                return this.range;
			}
		}

		public string Legend
		{
			get
			{
                return this.range.ToString() + " dB";
			}
		}

		public LedSwitchAssignerControlViewModel Switch
		{
			get
			{
                return this.switchViewModel;
			}
			// Subscribes to the new switch's PropertyChanged; the constructor sets it only once,
			// so there is a single subscription.
			private set
			{
                this.switchViewModel = value;
				((LedSwitchAssignerControlViewModel)this.switchViewModel).PropertyChanged += this.OnSwitchPropertyChanged;
			}
		}

        private LedSwitchAssignerControlViewModel switchViewModel;

		private void OnSwitchPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != "BoolLedState")
			{
				return;
			}
			// Switching off raises nothing, so listeners hear only about the range that became
			// active.
			if ((sender as LedSwitchAssignerControlViewModel).BoolLedState)
			{
				this.OnSwitchStateChanged();
			}
		}

		public event EventHandler SwitchStateChanged;

		private void OnSwitchStateChanged()
		{
			// Copying the delegate first keeps the null check and the call on the same handler
			// list.
			EventHandler eventHandler = this.SwitchStateChanged;
			if (eventHandler == null)
			{
				return;
			}
			eventHandler(this, EventArgs.Empty);
		}

		public void LoadInScope(AssignerScope assignerScope)
		{
			// The key has no space before "dB", unlike Legend.
			this.Switch.BuildAssignerControl(assignerScope, this.Range.ToString() + "dBButton");
		}
	}
}
