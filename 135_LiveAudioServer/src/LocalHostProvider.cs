/*
 * Builds a fixed local host identity once, at construction, and returns the same Host and grouping
 * id on every read. The host name comes from the LocalHostNameProvider singleton, and the grouping
 * id is named "Local" with index 1.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    public class LocalHostProvider : IProvidesLocalHost
    {
        private readonly Host localHost;
        private readonly GroupingID hostGroupingId;

        public LocalHostProvider()
        {
            hostGroupingId = new GroupingID("Local", new Index(1));
            localHost = new Host(Singleton<LocalHostNameProvider>.Instance.LocalHostName, new DeviceID("12345"),
                new Classification("Live Console", false));
        }

        public Host LocalHost
        {
            get { return localHost; }
        }

        public GroupingID HostGroupingId
        {
            get { return hostGroupingId; }
        }
    }
}
