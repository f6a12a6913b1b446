using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using DraneNo.IODevice.GenericControl;

namespace DraneNo.IODevice.GenericControl
{
	/// <summary>
	///     Derived class that shows the manufacturer name of the device as text.
	///     Overrides the base class's RefreshDisplays.  On each refresh it reads the manufacturer name
	///     and, when one is available, sends it to the displays.
	/// </summary>
	sealed class DeviceManufacturerText : SymbolResolverConditionSet
	{
		/// <summary>
		/// Shared initial value passed to the base, so a new instance shows empty text until a
		/// manufacturer name is read.
		/// </summary>
		static readonly TextValueEventArgs emptyText = new TextValueEventArgs(string.Empty);

		public DeviceManufacturerText(FunctionId functionId)
			: base(functionId, DisplayAs.text, emptyText) {}

		protected override void RefreshDisplays()
		{
			var manufacturerName = GetManufacturerName();

			// A null name sends nothing, so the displays keep whatever text they last showed
			// rather than being blanked.
			if (null != manufacturerName)
				SendToDisplays(new TextValueEventArgs(manufacturerName));
		}
		 
		string GetManufacturerName() { return RegisterDatabase(ddvs => ddvs.ManufacturerName); }

		/// <summary>
		///     Concrete builder class that constructs an instance of this class.
		/// </summary>
		public class Builder : IBuildsDeviceControlComponent
		{
			public Builder() {}
			IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int index)
			{
				// The trailing zero is passed for every instance this builder makes; only
				// regularity and index vary.
				return new DeviceManufacturerText(new FunctionId("DeviceManufacturer", regularity, index, 0));
			}
		}
	}
}
