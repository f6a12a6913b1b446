/*
 * Defines four named values, numbered 0 to 3 in declaration order because none has an explicit
 * value.
 */
using System.Diagnostics.CodeAnalysis;
using System.Management;

using PRIRORA.Severity;
using USBUtils;

using PRIRORA.UtilsLib;
using FTD2XX_NET;
using PRIRORA.IODevice;

namespace SyncCard
{
	public enum AspectContextAspectToken
	{
		queryID,
		activeFont,
		sessionCache,
		uriHandle,
	}
}
