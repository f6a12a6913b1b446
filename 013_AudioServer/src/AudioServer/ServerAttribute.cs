/*
 * An assigner for a delay-style real value whose display can switch between delay units and
 * gain-constant units. BatchBuildStore sets the units, legends and inversion together and then
 * calls PrepareAgain. Real inputs go to the parent's RebuildForm. Touch inputs are dropped without
 * a log entry. Any other input type is traced as an error.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class ServerAttribute : RealAssignerFunction
	{

		private readonly PackageAttribute previousPropStore;

		private string[] RegisterMethod(
			DisplayUnits displayUnits)
		{
			// Both gain-constant unit types pick the rate legends. Every other unit type picks the
			// delay legends.
			string[] legends = (displayUnits == DisplayUnits.GainConstantDelay || displayUnits == DisplayUnits.GainConstantMeasure)
				? StandardLegends.RateLegends
				: StandardLegends.FxDelayLegends;
			string[] fullLegends;
			if (legendsPostfix == null)
			{
				fullLegends = legends;
			}
			else
			{
				// The postfix rule matches PartitionCollection: the first entry stays bare and
				// each base legend follows with the suffix added, so N legends become N+1.
				fullLegends = new string[legends.Length + 1];
				fullLegends[0] = legends[0];
				for (int i = 0; i < legends.Length; i++)
				{
					fullLegends[i + 1] = legends[i] + legendsPostfix;
				}
			}
			return fullLegends;
		}

		public void BatchBuildStore(DisplayUnits displayUnits)
		{
			SetDisplayUnits(displayUnits, false);
			ReplaceLegends(RegisterMethod(displayUnits), false);
			// Inversion is turned on for exactly the same unit types that get rate legends, so the
			// legends and the direction change together.
			SetInverted(
				displayUnits == DisplayUnits.GainConstantDelay || displayUnits == DisplayUnits.GainConstantMeasure,
				false);
			// All three setters above are called with false, and this one call then refreshes the
			// assigner in a single step.
			PrepareAgain();
		}

		private string legendsPostfix;
		/// <summary>
		/// Receives appropriate <see cref="ValueEventArgs"/> from an app.
		///
		/// Responsible for sanity checking that the received arguments are of the correct
		/// type.
		///
		/// Initiates update to DspDelay processing block.
		/// </summary>
		protected override void Input(ValueEventArgs e)
		{
			RealValueEventArgs reve = e as RealValueEventArgs;
			if (reve != null)
			{
				previousPropStore.RebuildForm(reve.RealValue);
			}
			else if (!(e is TouchValueEventArgs))
			{
				// Touch events are excluded from this branch, so only unexpected types create
				// error entries.
				PackageAttribute.syncObjectPosition.TraceEvent(TraceEventType.Error, 0,
					"DspDelayAssignerFunction received invalid input of type {0}", e.GetType());
			}
		}
	}
}
