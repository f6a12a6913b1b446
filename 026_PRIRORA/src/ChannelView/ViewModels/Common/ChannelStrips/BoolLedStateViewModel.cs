/*
 * Drives a boolean LED that is lit only when the last prepare event reports valid output and the
 * last LED value is On. Each of the two overrides stores its own event and recomputes, so the
 * events can arrive in either order.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace ChannelView.ViewModels.Common.ChannelStrips
{
	public class BoolLedStateViewModel : BoolAssignerControlViewModel
	{
		#region private variables
		private LedValueEventArgs _ledValue;
		private PrepareEventArgs _prepareEventArgs;
		#endregion

		public BoolLedStateViewModel()
		{
		}

		protected override void HandlePrepare(PrepareEventArgs prepareEventArgs)
		{
			_prepareEventArgs = prepareEventArgs;
			UpdateBoolValue();
		}

		#region private functions
		private void UpdateBoolValue()
		{
			// Until both events have arrived, a null-conditional gives null, which never equals
			// the enum value, so BoolValue stays false.
			BoolValue = (_prepareEventArgs?.OutputValid == OutputValidity.OutputValid &&
				     _ledValue?.LedStatus == LedStatus.On);
		}
		#endregion

		#region AssignerControlViewModelBase override functions
		protected override void SetBoolValueFromLedValueEventArgs(LedValueEventArgs ledValue)
		{
			_ledValue = ledValue;
			UpdateBoolValue();
		}
		#endregion

	}
}
