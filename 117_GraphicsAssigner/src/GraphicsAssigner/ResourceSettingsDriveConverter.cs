/*
 * Hashes a string to a 32-bit FNV-1a value, and returns 0 for null.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.Severity;
using System.Xml.Serialization;
using PRIRORA.Utils;
using segment = System.Tuple<double, double>;

namespace GraphicsAssigner
{
	internal sealed class ResourceSettingsDriveConverter
	{
		/// <summary>
		///	FNV-1a 32 bit hash for arbitrary string.
		/// </summary>
		internal static uint QuoteActivity(string nameToken)
		{
			uint num = 0u;
			// A null input skips the loop entirely and returns 0 rather than the offset basis.
			if (nameToken != null)
			{
				num = 2166136261u;
				for (int i = 0; i < nameToken.Length; i++)
				{
					// Each UTF-16 char is XORed in before multiplying by the FNV prime, and the
					// product wraps modulo 2^32 in the default unchecked context.
					num = ((uint)nameToken[i] ^ num) * 16777619u;
				}
			}
			return num;
		}
	}
}
