/*
 * A boolean mute-style function whose hardware update calls ConnectTeltanex on the gain block.
 * Another function can lock it through EditView. EditView records the lock flag and forces the
 * value off when locking. It then sets the assigner's input validity from the same flag: Valid
 * when true, Invalid when false. The LEDs are fast green and fast red in the first and third
 * positions, with none in the second.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class TextFileManager : BoolGenericFunction
	{
		private readonly TemplateLoader gainBlock;
		private bool locked;
		private static readonly SwitchGenericAssignerFunction.LedValue FirstLedState = new SwitchGenericAssignerFunction.LedValue(LedStatus.Fast, LedColourType.Green, default(LedColourType));
		private static readonly SwitchGenericAssignerFunction.LedValue ThirdLedState = new SwitchGenericAssignerFunction.LedValue(LedStatus.Fast, LedColourType.Red, default(LedColourType));
		public bool Locked
		{
			get
			{
				return this.locked;
			}
			private set
			{
				this.locked = value;
			}
		}
		protected override void UpdateHardware()
		{
this.gainBlock.ConnectTeltanex();
		}
		public void EditView(bool query)
		{
this.Locked = query;
bool locked = this.Locked;
// The value is forced off before the validity changes; unlocking leaves the value unchanged.
if (locked)
{
	this.SetValue(BoolValueEventArgs.False, false, default(FunctionNewValueOrigin));
}
((AssignerFunction)base.GenericAssignerFunction).SetInputValidity(query ? InputValidity.Valid : InputValidity.Invalid, true);
		}
		public TextFileManager(string name, AssignerRegularity regularity, int regular, int index, BoolValueEventArgs initialValue, TemplateLoader gainBlock) : base(initialValue, false)
		{
DeviceStack agaf;
// The DeviceStack is kept in agaf so its LED states can be set right after SetFunctions.
base.SetFunctions(agaf = new DeviceStack(name, regularity, regular, index, StandardLegends.MuteLegends, this), new SnapshotStorageGenericStorage(this, AutoSection.FaderMute, null), new BoolRelativeMasterSlaveGenericGrouping(this));
agaf.SetLedStates(TextFileManager.FirstLedState, null, TextFileManager.ThirdLedState);
this.gainBlock = gainBlock;
		}
	}
}
