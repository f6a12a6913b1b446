/*
 * Holds a byte index and a bit mask, packed with no padding into two consecutive bytes.
 */
using System.Runtime.InteropServices;

namespace SyncCard
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct ConditionDictionaryAspectToken
	{
		private byte byteNo;
		private byte mask;

		public byte ByteNo { get { return byteNo; } set { byteNo = value; } }
		public byte      Mask { get { return mask; } set { mask = value; } }
	}
}
