/*
 * Detects only the LAN adapter, trying DetectComExpressBoardAdapterWithId first and, if that
 * fails, matching hardware names from the shared NetworkAdapters singleton against a fixed list.
 * The overridden properties give the LAN role's PCI bus number (2 with a GPU, 1 without) and its
 * PnP device ID to the base class.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils.Platform
{
	public class MeterBridgeAdapterDetection : BroadcastAdapterDetection
	{
		private static readonly List<string> PrimaryDfiAdapterNames = new List<string>
		{
			"Intel(R) Ethernet Connection I217-LM",
			"Intel(R) Ethernet Connection I219-LM",
		};

		public MeterBridgeAdapterDetection()
		{
			DetectionActions = new Dictionary<NetAdapterId, System.Func<List<string>, string>>
			{
				[NetAdapterId.Lan] = DetectLan
			};
		}

		/// <summary>
		/// Each property read builds a new dictionary, so changes made by a caller are not kept.
		/// </summary>
		public override Dictionary<NetAdapterId, int> ComExpressIdToPciBusNumDictionaryWithGpu => new Dictionary<NetAdapterId, int>
		{
			[NetAdapterId.Lan] = 2
		};

		public override Dictionary<NetAdapterId, int> ComExpressIdToPciBusNumDictionaryNoGpu => new Dictionary<NetAdapterId, int>
		{
			[NetAdapterId.Lan] = 1
		};

		public override Dictionary<NetAdapterId, string> ComExpressIdToPnpDeviceIdDictionary => new Dictionary<NetAdapterId, string>
		{
			[NetAdapterId.Lan] = ComExpressIntelI210PnpId,
		};

		private string DetectLan(List<string> availableAdaptersUniqueIdentifiers)
		{
			// The name-based scan runs only when the board lookup returns false; its result then
			// replaces whatever the out value held.
			if (!DetectComExpressBoardAdapterWithId(availableAdaptersUniqueIdentifiers, NetAdapterId.Lan, out string validUniqueId))
			{
				validUniqueId = DetectMeterBridgeDfiOnBoardAdapter(availableAdaptersUniqueIdentifiers);
			}

			// Logged at Information level even when no adapter is found.
			s_trace.TraceEvent(TraceEventType.Information,
				0, "MeterBridgeAdapterDetection: Lan adapter detection. " + (string.IsNullOrEmpty(validUniqueId) ? "Unable to find suitable adapter" : "Identified valid adapter " + validUniqueId));

			return validUniqueId;
		}

		/// <summary>
		/// Last matching ID in the list wins; null configurations and blank hardware names are
		/// skipped, and no match gives an empty string.
		/// </summary>
		private string DetectMeterBridgeDfiOnBoardAdapter(List<string> availableAdaptersUniqueIdentifiers)
		{
			var validUniqueId = string.Empty;

			foreach (var availableAdDapterId in availableAdaptersUniqueIdentifiers)
			{
				var adapter = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(availableAdDapterId);
				var detectedName = adapter?.HardwareName;

				if (string.IsNullOrWhiteSpace(detectedName))
				{
					continue;
				}

				if (PrimaryDfiAdapterNames.Contains(detectedName))
				{
					validUniqueId = availableAdDapterId;
				}
			}

			return validUniqueId;
		}

		/// <summary>
		/// Returns 0 for every input.
		/// </summary>
		public override int IdentifyAdapterPcbOrder(string hardwareName, string pnpIdString)
		{
			return 0;
		}
	}
}
