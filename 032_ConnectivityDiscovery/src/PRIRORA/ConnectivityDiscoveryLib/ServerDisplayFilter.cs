/*
 * Decides which remote servers appear to the user and sets a server's status from its protocol
 * version and from whether the network database says it knows this machine.
 * IsValidRemoteServerForDisplay rejects hidden servers unless they are connected, then local
 * servers and those with a blank endpoint user name, and then applies the model check. The status
 * method only acts on Disconnected, IncompatibleVersions or DoesNotRecogniseUs servers, unless
 * alwaysSet is true.
 */
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
	public static class ServerDisplayFilter
	{
		public static bool IsValidRemoteServerForDisplay(ServerConnectionData s)
		{
			// A hidden server is still shown while its status counts as connected.
			if (s.HideFromUser && !ServerConnectionDataEx.IsConnected(s.ServerStatus))
			{
				return false;
			}
			if (s.IsLocal || string.IsNullOrWhiteSpace(s.EndpointUserName))
			{
				return false;
			}
			return IsModelAllowed(s);
		}

		private static bool IsLocalModelSupported(Model model)
		{
			return true;
		}

		private static bool IsServerModelSupported(Model model)
		{
			return true;
		}

		public static bool VersionsCompatible(ServerConnectionData s)
		{
			if (s == null)
			{
				return false;
			}
			// Only the major protocol version is compared: major 8 with any minor passes, while
			// major 7 or 9 fails.
			if (s.ConnectionProtocolMajorVer == 8)
			{
				return true;
			}
			return false;
		}

		public static void CheckForAndSetVersionCompatibilityDisconnecedAndAwaitingDiscovery(ServerConnectionData scd, NetworkComponentType componentTypeToSearchFor, bool alwaysSet = false)
		{
			// With alwaysSet true, the status is recomputed whatever it currently is, including
			// connected states.
			if ((scd.ServerStatus == ServerConnectionStatus.Disconnected || scd.ServerStatus == ServerConnectionStatus.IncompatibleVersions || scd.ServerStatus == ServerConnectionStatus.DoesNotRecogniseUs) | alwaysSet)
			{
				if (VersionsCompatible(scd))
				{
					// The lookup uses the server's IP address and the component type's name as
					// text.
					bool? flag = NetworkDatabase.Instance.DoTheyKnowAboutUs(scd.EndPointIpAddress, componentTypeToSearchFor.ToString());
					if (flag.HasValue)
					{
						if (flag.Value)
						{
							scd.ServerStatus = ServerConnectionStatus.Disconnected;
						}
						else
						{
							scd.ServerStatus = ServerConnectionStatus.DoesNotRecogniseUs;
						}
					}
					else
					{
						// No answer from the database is treated the same as a positive answer,
						// leaving the server Disconnected.
						scd.ServerStatus = ServerConnectionStatus.Disconnected;
					}
				}
				else
				{
					scd.ServerStatus = ServerConnectionStatus.IncompatibleVersions;
				}
			}
		}

		private static bool IsModelAllowed(ServerConnectionData server)
		{
			Model model = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
			// An unsupported local model hides remote servers only on a console and allows them
			// elsewhere.
			if (!IsLocalModelSupported(model))
			{
				if (ProcessUtil.IsOnAConsole)
				{
					return false;
				}
				return true;
			}
			if (ProcessUtil.IsOnAConsole && !IsServerModelSupported(server.ServerModel))
			{
				return false;
			}
			return true;
		}
	}
}
