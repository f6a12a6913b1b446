/*
 * Assigns each network role (OCP primary, Dante primary, Dante secondary, LAN) a detector that
 * picks one adapter unique ID from the list of available IDs. OCP and LAN detection look up each
 * ID's configuration in the shared NetworkAdapters singleton and match its hardware name against a
 * fixed name list. Dante detection asks GetIndexedAdaptersByPnpIdRoot for adapters under one PnP
 * ID root and takes one of exactly two by position. Each detector returns an empty string when
 * nothing fits and traces the outcome.
 */
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.NetworkUtils.Platform
{
	public class LiveAdapterDetection : AdapterDetection
	{
		/// <summary>
		/// Hardware names accepted as the OCP primary adapter; List.Contains compares whole strings
		/// with default equality, so a name must match exactly, including case.
		/// </summary>
		private static readonly List<string> s_primaryOcpAdapterNames = new List<string>
		{
			"Intel(R) 82579LM Gigabit Network Connection",
			"Intel(R) Ethernet Connection (2) I219-LM"
		};

		/// <summary>
		/// Hardware names accepted as the LAN adapter, matched exactly in the same way.
		/// </summary>
		private static readonly List<string> s_lanAdapterNames = new List<string>
		{
			"Intel(R) 82574L Gigabit Network Connection",
			"Intel(R) I210 Gigabit Network Connection"
		};

		/// <summary>
		/// PnP ID root passed to GetIndexedAdaptersByPnpIdRoot to select the adapters used for the
		/// Dante roles.
		/// </summary>
		private const string StarTechSPEXD4SubPnpIdNoRev = "VEN_10EC&DEV_8168&SUBSYS_012310EC";

		public LiveAdapterDetection()
		{
			// Only these four roles get a detector here; any other role has no entry in
			// DetectionActions.
			DetectionActions = new Dictionary<NetAdapterId, Func<List<string>, string>>
			{
				[NetAdapterId.OcpPrimary] = DetectOcpPrimary,
				[NetAdapterId.DantePrimary] = DetectDantePrimary,
				[NetAdapterId.DanteSecondary] = DetectDanteSecondary,
				[NetAdapterId.Lan] = DetectLan
			};
		}

		public override int IdentifyAdapterPcbOrder(string hardwareName, string pnpIdString)
		{
			// Returns 0 for every hardware name and PnP ID.
			return 0;
		}

		private string DetectOcpPrimary(List<string> availableAdaptersId)
		{
			return DetectOcpLanAdapters(availableAdaptersId, NetAdapterId.OcpPrimary);
		}

		private string DetectLan(List<string> availableAdaptersId)
		{
			return DetectOcpLanAdapters(availableAdaptersId, NetAdapterId.Lan);
		}

		/// <summary>
		/// Scans every ID and keeps overwriting uniqueId, so the last match wins: with IDs A and B
		/// both carrying an OCP name, B is returned. A role other than OcpPrimary or Lan falls into
		/// the default branch for every ID and yields an empty string.
		/// </summary>
		private string DetectOcpLanAdapters(List<string> availableAdaptersId, NetAdapterId id)
		{
			string uniqueId = string.Empty;

			foreach (var availableAdDapterId in availableAdaptersId)
			{
				AdapterConfig ac = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(availableAdDapterId);
				string adapterHardwareName = ac?.HardwareName;
				// IDs with no configuration or a blank hardware name are skipped, not treated as
				// matches.
				if (string.IsNullOrWhiteSpace(adapterHardwareName))
				{
					continue;
				}

				switch (id)
				{
					case NetAdapterId.OcpPrimary:
						if (!s_primaryOcpAdapterNames.Contains(adapterHardwareName))
						{
							continue;
						}

						break;

					case NetAdapterId.Lan:
						if (!s_lanAdapterNames.Contains(adapterHardwareName))
						{
							continue;
						}

						break;

					default:
						continue;
				}

				uniqueId = availableAdDapterId;
			}

			// An empty result is traced at Error level, a found one at Information.
			s_trace.TraceEvent(
				string.IsNullOrEmpty(uniqueId) ? TraceEventType.Error : TraceEventType.Information,
				0, "LiveAdapterDetection: {0} adapter detection. {1}",
				id,
				string.IsNullOrEmpty(uniqueId)
					? "Unable to find suitable adapter"
					: "Identified valid adapter " + uniqueId
			);

			return uniqueId;
		}

		private string DetectDantePrimary(List<string> availableAdaptersId)
		{
			return DetectDanteAdapters(availableAdaptersId, NetAdapterId.DantePrimary);
		}

		private string DetectDanteSecondary(List<string> availableAdaptersId)
		{
			return DetectDanteAdapters(availableAdaptersId, NetAdapterId.DanteSecondary);
		}

		private string DetectDanteAdapters(List<string> availableAdaptersId, NetAdapterId id)
		{
			var uniqueId = DetectPciDanteAdapters(availableAdaptersId, id);

			s_trace.TraceEvent(
					string.IsNullOrEmpty(uniqueId) ? TraceEventType.Error : TraceEventType.Information,
					0, "LiveAdapterDetection: " + id + " adapter detection. " + 
					(string.IsNullOrEmpty(uniqueId)
						? "Unable to find suitable adapter"
						: "Identified valid adapter " + uniqueId));

			return uniqueId;
		}

		/// <summary>
		/// Needs exactly two adapters: DantePrimary takes index 1 and DanteSecondary index 0. With
		/// 0, 1 or 3 adapters the result is empty. With two adapters and any other role, the result
		/// is also empty but nothing is logged here.
		/// </summary>
		private string DetectPciDanteAdapters(List<string> availableAdaptersId, NetAdapterId danteId)
		{
			string validUniqueId = string.Empty;

			string[] adapters = GetIndexedAdaptersByPnpIdRoot(availableAdaptersId, StarTechSPEXD4SubPnpIdNoRev);

			if (adapters.Length == 2)
			{
				switch (danteId)
				{
					case NetAdapterId.DantePrimary:
						validUniqueId = adapters[1];
						break;

					case NetAdapterId.DanteSecondary:
						validUniqueId = adapters[0];
						break;
				}
			}
			else
			{
				// This trace fires whenever the adapter count is not two, whatever role was
				// requested.
				s_trace.TraceEvent(TraceEventType.Error, 0, string.Format("Live DetectPciDanteAdapters: bad id {0}", danteId));
			}

			return validUniqueId;
		}
	}
}
