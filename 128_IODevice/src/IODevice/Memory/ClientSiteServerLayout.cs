/*
 * Declares one DeploySolution operation that takes a StubSiteServerLayout window.
 */
using System;

namespace PRIRORA.IODevice.Memory
{
    public interface ClientSiteServerLayout 
	{
		bool DeploySolution(StubSiteServerLayout window);
	}
}
