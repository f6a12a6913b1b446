/*
 * Hashes two strings and two integers into a 64-bit value. The first two characters of k, tweak
 * and i seed the state and are mixed first. Then k2 is consumed as two UTF-16 characters per
 * 32-bit word, twelve bytes per block, with its length folded into c. A final switch absorbs the
 * leftover characters.
 */
namespace PRIRORA.UtilsLib
{
	using System;

	/// <summary>
	/// 基于混合运算的字符串哈希函数
	/// </summary>
	public static class ContextManager
	{
		/// <summary>
		/// 根据一定的参数生成一个随机的值， 这由底层哈希函数保证
		/// </summary>
		/// <param name="k2">密钥</param>
		/// <param name="k">密钥</param>
		/// <param name="tweak">调整值</param>
		/// <param name="i">索引</param>
		/// <returns>一个可以被看做是随机的值</returns>
		public static ulong BatchBuildMenu(string k2, string k, int tweak, int i)
		{
			uint a, b, c;
			a = b = 0x9e3779b9;
			c = 0xdeadbeef;
			int offset = 0;

			// Only k[0] and k[1] are used, so k needs at least two characters, or an
			// IndexOutOfRangeException is thrown.
			a += (uint)(k[offset++] + (k[offset++] << 16));
			c += (uint)tweak;
			b += (uint)i;
			Mix(ref a, ref b, ref c);

			// The length is counted in bytes at two per character, so it is always even. keyLen
			// therefore leaves the loop as 0, 2, 4, 6, 8 or 10.
			var len = k2.Length * 2;
			var keyLen = len;
			offset = 0;
			while (keyLen >= 12)
			{
				a += (uint)(k2[offset++] + (k2[offset++] << 16));
				b += (uint)(k2[offset++] + (k2[offset++] << 16));
				c += (uint)(k2[offset++] + (k2[offset++] << 16));
				Mix(ref a, ref b, ref c);
				// 子序列将其分为长度为12的段， 重复上述操作直到其无法分割为12长度的子序列
				keyLen -= 12;
			}
			// 将不足12长的子序列通过穿插运算转变为12长的子序列
			c += (uint)len;
			// Each remainder case adds the leftover characters in order. For example, an
			// 8-character k2 leaves keyLen 4 at offset 6, so case 4 adds k2[6] and k2[7] into a.
			switch (keyLen)
			{
				case 10:
					a += (uint)(k2[offset++] + (k2[offset++] << 16));
					b += (uint)(k2[offset++] + (k2[offset++] << 16));
					c += (uint)(k2[offset] << 8);
					goto case 0;
				case 8:
					a += (uint)(k2[offset++] + (k2[offset++] << 16));
					b += (uint)(k2[offset++] + (k2[offset] << 16));
					goto case 0;
				case 6:
					a += (uint)(k2[offset++] + (k2[offset++] << 16));
					b += (uint)(k2[offset]);
					goto case 0;
				case 4:
					a += (uint)(k2[offset++] + (k2[offset] << 16));
					goto case 0;
				case 2:
					a += k2[offset];
					goto case 0;
				case 0:
					Mix(ref a, ref b, ref c);
					break;
				default:
					throw new Exception("Unhandled remainder.");
			}
			// 返回位场结果
			return ((ulong)b << 32) | c;
		}

		/// <summary>
		/// Scrambles the three words in place with nine subtract and shift-xor rounds, relying on
		/// uint wraparound.
		/// </summary>
		private static void Mix(ref uint a, ref uint b, ref uint c)
		{
			a -= b;
			a -= c;
			a ^= (c >> 13);
			b -= c;
			b -= a;
			b ^= (a << 8);
			c -= a;
			c -= b;
			c ^= (b >> 13);
			a -= b;
			a -= c;
			a ^= (c >> 12);
			b -= c;
			b -= a;
			b ^= (a << 16);
			c -= a;
			c -= b;
			c ^= (b >> 5);
			a -= b;
			a -= c;
			a ^= (c >> 3);
			b -= c;
			b -= a;
			b ^= (a << 10);
			c -= a;
			c -= b;
			c ^= (b >> 15);
		}
	}
}
