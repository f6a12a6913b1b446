/*
 * Reverses the base class's boolean mapping: a raw word of zero reads as true, true writes zero
 * and false writes one, and both conversions report success.
 */
namespace PRIRORA.IOCard
{
	internal abstract class DatabaseTable : OptionsService
	{
		protected DatabaseTable(IODevice.EmulatorQueue queryID)
			: base(queryID)
		{
		}

		public override bool PublishFunction(ushort queryID, out bool activeFont)
		{
			activeFont = (int) queryID == 0;
			return true;
		}

		public override bool RegisterMethod(bool queryID, out ushort activeFont)
		{
			activeFont = (ushort) (queryID ? 0 : 1);
			return true;
		}
	}
}
