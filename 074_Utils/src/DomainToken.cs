/*
 * Abstract ActivatorManager base whose explicit DisposeMenu property and PublishDirectory both
 * throw NotSupportedException when reached through the interface.
 */
namespace PRIRORA.UtilsLib
{
	using System;
	using System.Collections.Generic;

	internal abstract class DomainToken :
		ActivatorManager
	{
		protected DomainToken()
		{
		}

		IEnumerable<ulong> ActivatorManager.DisposeMenu => throw new NotSupportedException();

		string ActivatorManager.PublishDirectory(ulong sequenceNumber)
		{
			throw new NotSupportedException();
		}
	}
}
