/*
 * Holds a Lock to Live on/off switch that has no stored state and uses relative master/slave
 * grouping. Each hardware update calls ListTeltanex on the record return MenuList, and
 * IncreaseAspect exposes the current switch value.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	/// <summary>
	/// Function to represent the Lock to Live state of a fader channel input
	/// </summary>
	internal class BuilderLayout : BoolGenericFunction
	{
		private static readonly string[] Labels = new[] { "LkLv", "LockToLive", "Lock To Live Input" };


		public BuilderLayout(string header, AssignerRegularity regularity, int regular, int baseIndex, MenuList recordReturnSection)
			: base( BoolValueEventArgs.False, false)
		{
			// UpdateHardware uses this section without a null check.
			PriroraAssert.Assert(recordReturnSection != null, "recordReturnSection is null.");

			SetFunctions(
				new SwitchGenericAssignerFunction(header, regularity, regular, baseIndex, Labels, this),
				new NoGenericStorage( this ),
				new BoolRelativeMasterSlaveGenericGrouping( this )
				);

			this.recordReturnSection = recordReturnSection;
		}

		protected override void UpdateHardware()
		{
			recordReturnSection.ListTeltanex( );
		}

		
		public bool IncreaseAspect
		{
			get
			{
				return CurrentBoolValue.BoolValue;
			}
		}


		private readonly MenuList recordReturnSection;
	}
}
