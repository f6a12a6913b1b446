/*
 * Computes a 32-bit FNV-1a hash over the string's UTF-16 chars; null yields 0.
 */
namespace PRIRORA.Severity
{
	internal sealed class StoreType
	{
		internal static uint LoadCommand(string stringValue)
		{
			uint mFinalHash = default;
			if (stringValue != null)
			{
				const uint prime = 16777619;

				mFinalHash = 2166136261;

				for (var i = 0; i < stringValue.Length; i++)
				{
					mFinalHash = (((char) stringValue[i]) ^ mFinalHash) * prime;
				}
			}
			return mFinalHash;
		}
	}
}
