/*
 * Serves this machine's name, model, software version, protocol version and hide-from-user flag to
 * remote callers as a WCF service with keep-alive support. The host sets the model and version
 * string after construction, and both are read and written under one lock. Protocol versions are
 * fixed at construction.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
	/// <summary>
	/// Single instance mode means one object answers every call, so values set on it by the host
	/// are what all callers receive.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
	public class ServerNameService : KeepAliveService, IServerNameService, IKeepAlive
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("ServerNameService", SourceLevels.Warning);

		private string currentVersionString;

		private Model currentModel;

		private readonly int protocolMajorVersion;

		private readonly int protocolMinorVersion;

		private bool hideFromUser;

		private readonly object syncLock = new object();

		/// <summary>
		/// The machine name is read on each call rather than stored.
		/// </summary>
		public string CurrentName => ProcessUtil.MachineName;

		public Model CurrentModel
		{
			get
			{
				lock (syncLock)
				{
					return currentModel;
				}
			}
			set
			{
				lock (syncLock)
				{
					currentModel = value;
				}
			}
		}

		public string CurrentVersionString
		{
			get
			{
				lock (syncLock)
				{
					return currentVersionString;
				}
			}
			set
			{
				lock (syncLock)
				{
					currentVersionString = value;
				}
			}
		}

		/// <summary>
		/// Unlike model and version, this flag is read and written without the lock.
		/// </summary>
		public bool HideFromUser
		{
			get
			{
				return hideFromUser;
			}
			set
			{
				hideFromUser = value;
			}
		}

		/// <summary>
		/// The minor version is reported, but the display filter judges compatibility by the major
		/// version alone.
		/// </summary>
		public ServerNameService(int protocolMajorVer, int protocolMinorVer)
		{
			protocolMajorVersion = protocolMajorVer;
			protocolMinorVersion = protocolMinorVer;
		}

		public string GetName()
		{
			return CurrentName;
		}

		public Model GetModel()
		{
			return CurrentModel;
		}

		public string GetControlSoftwareVersion()
		{
			return CurrentVersionString;
		}

		public int GetConnectionProtcolMajorVersion()
		{
			return protocolMajorVersion;
		}

		public int GetConnectionProtcolMinorVersion()
		{
			return protocolMinorVersion;
		}

		public bool GetHideFromUser()
		{
			return HideFromUser;
		}
	}
}
