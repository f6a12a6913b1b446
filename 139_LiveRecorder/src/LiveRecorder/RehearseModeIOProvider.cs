/*
 * Exposes a subhost and the two channel collections of a bulk IO object to the settings control
 * through explicitly implemented interface properties. The constructor stores both references, and
 * each property reads them only when asked, mapping every channel to its Io through a static
 * selector.
 */
using System.Linq;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Madi;

namespace LiveRecorder
{
    /// <summary>
    /// This class is used for passing the IO's to RehearseMode.
    /// </summary>
    internal class RehearseModeIOProvider :
        IODevice.DriveOptionsRegistryTree,
        RehearseMode.PartitionHelperRegistryTree
    {
        private readonly SubHost subHost; // the root host subhost
        private readonly IODevice.TemplateSerializerRegistryTree bulkIO; // the root bulk io
		 
		public RehearseModeIOProvider(SubHost host, IODevice.TemplateSerializerRegistryTree io)
		{
			subHost = host;
		    bulkIO = io;
		}

	    SubHost RehearseMode.PartitionHelperRegistryTree.PrintControl
	    {
	        get { return subHost; }
	    }

	    IEnumerable<Domain> RehearseMode.PartitionHelperRegistryTree.DisableMemory
	    {
	        get
	        {
	            // Select is deferred, so the channel collection is read again on each enumeration
	            // rather than copied here.
	            return 
                    bulkIO.ProcessNetwork.Select(GetInputIo);
	        }
	    }

        IEnumerable<Domain> RehearseMode.PartitionHelperRegistryTree.ResolveForm
	    {
	        get
	        {
	            return
                    bulkIO.QuoteDisk.Select(GetOutputIo);
	        }
	    }

        /// <summary>
        /// Both selectors return the same member, so the collection passed in decides whether a
        /// result counts as input or output.
        /// </summary>
        private static Io GetInputIo(IODevice.PaneContextRegistryTree channel)
        {
            return channel.DeleteProcessAndTestStream;
        }

        private static Io GetOutputIo(IODevice.PaneContextRegistryTree channel)
        {
            return channel.DeleteProcessAndTestStream;
        }
    }
}
