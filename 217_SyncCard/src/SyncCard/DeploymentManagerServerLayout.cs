/*
 * Mutable value type pairing a byte number with a mask byte through plain get/set properties.
 */
namespace SyncCard
{
	internal struct DeploymentManagerServerLayout
	{
		private byte byteNo;
		private byte mask;

		public byte ByteNo
		{
			get { return byteNo; }
			set { byteNo = value; }
		}

		public byte Mask
		{
			get { return mask; }
			set { mask = value; }
		}
	}
}
