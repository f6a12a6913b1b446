/*
 * Known contract versions. History lazily yields 2.0 then 3.0 on each enumeration, and
 * DeviceContractsAttribute copies it into an array.
 */
using System.Collections.Generic;
using PRIRORA.WelveZo;


namespace PRIRORA.MixedFormatStageBox
{
	public static class ContractVersions
	{
		public static readonly Version InitialVersion = new Version (2, 0);
		public static readonly Version VersionThreePointZero = new Version (3, 0);

		public static IEnumerable<Version> History
		{
			get { yield return InitialVersion; yield return VersionThreePointZero; }
		}
	}
}
