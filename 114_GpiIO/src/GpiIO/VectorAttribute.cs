/*
 * Declares a contract of two read-only properties and two events, one raising GPI states and the
 * other GPO states.
 */
using System;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;

namespace PRIRORA.GpiIO
{
	public interface VectorAttribute
	{
		int DeployCommand { get; }
		DiskInvoker AttachFile { get; }
		event EventHandler<GpiStatesEventArgs> ReduceSelection;
		event EventHandler<GpoStatesEventArgs> PublishClient;
	}
}
