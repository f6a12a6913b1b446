/*
 * A plain pair of a byte number and a bit mask, both freely settable.
 */
namespace SyncCard
{
	internal struct TemplateInvokerRegistryTree
	{
		private byte byteNo;
		public byte ByteNo
		{
			get { return byteNo; }
			set { byteNo = value; }
		}
		private byte mask;
		public byte Mask
		{
			get { return mask; }
			set { mask = value; }
		}
	}
}
