/*
 * Contract for a path object that exposes an InUse flag, an InUseChanged event and its
 * RegularAndRegularity value.
 */
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.EventManagement.Hosts.AudioServerInterfaces
{
	public interface IEventManagerAccessiblePath
	{
		#region Events

		event EventHandler InUseChanged;

		#endregion Events

		#region Properties

		bool InUse { get; }

		RegularAndRegularity RegularAndRegularity { get; }

		#endregion Properties
	}
}
