/*
 * Forwards a control's slot values to a pass-through function's displays, but only while the
 * control reports valid output. The PrepareChanged handler records output validity and blanks the
 * displays as soon as it turns invalid. The DisplayChanged handler forwards a regularity and
 * regular pair when the value is an EffectsRackSlotId of PerRackSlot or NotSet regularity, and
 * blanks the displays otherwise.
 */
using PRIRORA.AssignerLib;
using static PRIRORA.AssignerLib.Assigner;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib.GroupHelpers
{
	public class EffectsRackSlotIdToRegularityRegularHelper
	{
		public EffectsRackSlotIdToRegularityRegularHelper(string namePrefix, AssignerRegularity regularity, int regular, int index)
		{
			regRegFn = new PassThroughFunction($"{namePrefix}.Fn", regularity, regular, index);

			var eac = new EventAssignerControl($"{namePrefix}.Ctrl", regularity, regular, index);
			// Validity must arrive here before DisplayChanged will forward anything, because the
			// field starts out invalid.
			eac.PrepareChanged += (o, e) =>
			{
				outputValid = e.OutputValid;

				if (outputValid == OutputValidity.OutputInvalid)
				{
					regRegFn.SendToDisplays(RegularityRegularValueEventArgs.NotSet);
				}
			};

			eac.DisplayChanged += (o, e) =>
			{
				// A valid slot value of any other regularity sends nothing, so the displays keep
				// their last value.
				if (e is EffectsRackSlotIdValueEventArgs regReg && outputValid == OutputValidity.OutputValid)
				{
					if (regReg.Regularity == AssignerRegularity.PerRackSlot || regReg.Regularity == AssignerRegularity.NotSet)
					{
						regRegFn.SendToDisplays(new RegularityRegularValueEventArgs(regReg.Regularity, regReg.Regular));
					}
				}
				else
				{
					regRegFn.SendToDisplays(RegularityRegularValueEventArgs.NotSet);
				}
			};
		}

		// AssignerFunction uses lambda functions to communicate up to the ControlGroup. We don't want to asssign
		// that in here, we just want to deal with passing events according to the validity of the ctrl
		class PassThroughFunction : AssignerFunction
		{
			public PassThroughFunction(string name, AssignerRegularity regularity, int regular, int index)
				: base(name, regularity, regular, index, DisplayAs.DisplayAsNothing, null, InputValidity.InputValid, OutputValidity.OutputValid)
			{
			}

			/// <summary>
			/// Input is ignored, so this function only pushes values out to displays.
			/// </summary>
			protected override void Input(ValueEventArgs args)
			{
			}
		}

		private readonly PassThroughFunction regRegFn;
		private OutputValidity outputValid = OutputValidity.OutputInvalid;
	}
}
