/*
 * Builds the local host identity once, at construction. It creates a grouping named Local with
 * index 1 and a host carrying the local host name, a fixed device ID and a Live Console
 * classification. Both getters return those same instances.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using System;

namespace LiveAudioServer
{
	public class ProcessLoaderDatabaseEditor : IProvidesLocalHost
	{
	    private readonly Host localHost;
	    private readonly GroupingID hostGroupingId;

	    public ProcessLoaderDatabaseEditor()
	    {
	        hostGroupingId = new GroupingID("Local", new Index(1));
	        localHost = new Host(Singleton<LocalHostNameProvider>.Instance.LocalHostName, new DeviceID("12345"), new Classification("Live Console", false));
	    }

	    public Host LocalHost { get { return localHost; } }

	    public GroupingID HostGroupingId { get { return hostGroupingId; } }
	}
}
