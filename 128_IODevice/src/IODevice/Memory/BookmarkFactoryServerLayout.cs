/*
 * Declares an int DeployIcon property and a PrintStub lookup by index.
 */
using System;

namespace PRIRORA.IODevice.Memory
{
    public interface BookmarkFactoryServerLayout
	{
		int DeployIcon 
		{ 
			get; 
		}
		StubInvokerServerLayout PrintStub(int index);
	}
}
