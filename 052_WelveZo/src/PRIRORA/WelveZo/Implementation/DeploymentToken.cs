/*
 * Holds the parsed header of one message part: the originator and destination versions, the
 * multi-part id and total, the part's index and the operation code. QuoteOptions reports whether
 * the originator version is comprehensible. The one-argument constructor leaves the destination as
 * Version.None and all the numbers at zero.
 */
using System;
namespace PRIRORA.WelveZo.Implementation
{
	internal class DeploymentToken
	{
		public readonly Version categoryHeader;

		public readonly Version containerInstance = Version.None;

		public readonly uint logCount;

		public readonly uint versionAvailable;

		public readonly uint managerList;

		public readonly uint dataInitialized;

		public bool QuoteOptions => ProtocolVersioning.VersionIsComprehensible(categoryHeader);

		public DeploymentToken(Version originator)
		{
			categoryHeader = originator;
		}

		public DeploymentToken(Version originator, Version destination, MultiPartMessagingId multiPartMessagingId, uint multiPartMessagingIndex, uint operationCode)
		{
			categoryHeader = originator;
			containerInstance = destination;
			logCount = multiPartMessagingId.Id;
			versionAvailable = multiPartMessagingId.Total;
			managerList = multiPartMessagingIndex;
			dataInitialized = operationCode;
		}
	}
}
