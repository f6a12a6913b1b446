/*
 * Supplies one shared description of the local machine. This is a Host built from the imported
 * host name, a fixed device id and the console classification, plus a grouping id named Local with
 * index 1.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.NetworkTypes.IODevice;

namespace LiveAudioServer
{
	[Export(typeof (IProvidesLocalHost))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class LocalHostProvider : IProvidesLocalHost
	{
		private const string LocalDeviceId = "12345";
		public static Classification LocalClassification = new Classification("Live Console", false);
		private readonly Host localHost;
		private readonly GroupingID hostGroupingId;

		/// <summary>
		/// Both values are computed here, once per instance, and only read afterwards.
		/// </summary>
		[ImportingConstructor]
		private LocalHostProvider(IProvidesLocalHostName localHostNameProvider)
		{
			localHost = new Host(localHostNameProvider.LocalHostName, new DeviceID(LocalDeviceId), LocalClassification);
			hostGroupingId = new GroupingID("Local", new Index(1));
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
