using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.MadiBridge.Driver
{
	/// <summary>
	/// Device classification of the MADI bridge. No file gives its model id, so it names none.
	/// </summary>
	internal sealed class MadiBridgeDeviceClassification : PriroraDeviceClassification
	{
		public MadiBridgeDeviceClassification()
			: base(Constants.Title)
		{
		}

		public override string DefaultName
		{
			get { return Constants.DefaultName; }
		}
	}
}
