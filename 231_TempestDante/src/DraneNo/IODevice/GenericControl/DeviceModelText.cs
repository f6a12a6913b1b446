using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using DraneNo.IODevice.GenericControl;

namespace DraneNo.IODevice.GenericControl
{
	/// <summary>
	///     Derived class that shows the model name of the device as text.
	///     Overrides the base class's RefreshDisplays.  On each refresh it reads the model name
	///     and, when one is available, sends it to the displays.
	/// </summary>
	sealed class DeviceModelText : SymbolResolverConditionSet
	{
		/// <summary>
		/// Shared initial value passed to the base, so a new instance shows empty text until a
		/// model name is read.
		/// </summary>
		static readonly TextValueEventArgs emptyText = new TextValueEventArgs(string.Empty);

		public DeviceModelText(FunctionId functionId)
			: base(functionId, DisplayAs.text, emptyText) {}

		protected override void RefreshDisplays()
		{
			var deviceModel = GetModelName();

			// A null model sends nothing, leaving the previous text on the displays instead of
			// clearing them.
			if (null != deviceModel)
				SendToDisplays(new TextValueEventArgs(deviceModel));
		}
		 
		string GetModelName() { return RegisterDatabase(ddvs => ddvs.ModelName); }

		/// <summary>
		///     Concrete builder class that constructs an instance of this class.
		/// </summary>
		public class Builder : IBuildsDeviceControlComponent
		{
			public Builder() {}
			IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int index)
			{
				return new DeviceModelText(new FunctionId("DeviceModel", regularity, index, 0));
			}
		}
	}
}
