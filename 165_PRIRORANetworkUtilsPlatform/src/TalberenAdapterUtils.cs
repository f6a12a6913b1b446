/*
 * Picks a non-embedded adapter from WMI objects: the MAC of the adapter with the lowest routing
 * metric, or failing that a non-embedded LAN address, is matched to an info object whose unique ID
 * is returned. FindBestNonEmbeddedAdapterInfo only reports that ID, while
 * FindAndSaveBestNonEmbeddedAdapterInfo also assigns it as the current LAN adapter.
 * GetValidEnabledAdapters filters the info objects to enabled adapters with a MAC and a connection
 * name.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using PRIRORA.Severity;

namespace PRIRORA.NetworkUtils.Platform
{
	public class TalberenAdapterUtils : AdapterUtils
	{
		static readonly SeverityTraceSource s_trace = new SeverityTraceSource("TalberenAdapterUtils", SourceLevels.Information);

		public TalberenAdapterUtils(AdapterDetection detectionInfo, DetectionScope detectionScope, bool saveAdapterSelectionOnDisk):
				base("Talberen", detectionInfo, detectionScope, s_trace, saveAdapterSelectionOnDisk)
		{}

		public string FindAndSaveBestNonEmbeddedAdapterInfo(List<ManagementObject> infoObs,
															List<ManagementObject> configObs)
		{
			// When AdaptersSavedToFile is false, no search is made and null is returned.
			if (!AdaptersSavedToFile)
			{
				// do nothing
				return null;
			}

			var mo = FindBestNonEmbeddedAdapterManagementObject(infoObs, configObs);
			if (mo == null)
			{
				return null;
			}

			// An empty ID yields null and leaves the current LAN assignment unchanged.
			var savedAdapterUniqueIdentifier = AdapterWmiUtils.GetAdapterUniqueIdentifier(mo, 31);

			if (string.IsNullOrEmpty(savedAdapterUniqueIdentifier))
			{
				return null;
			}

			// Runs only after an ID is found, so a failed search never overwrites the LAN
			// assignment.
			AssignCurrentAdapter(NetAdapterId.Lan, savedAdapterUniqueIdentifier);

			return savedAdapterUniqueIdentifier;
		}


		public string FindBestNonEmbeddedAdapterInfo(List<ManagementObject> infoObs,
													 List<ManagementObject> configObs)
		{
			var mo = FindBestNonEmbeddedAdapterManagementObject(infoObs, configObs);
			if (mo == null)
			{
				return null;
			}

			// The identifier is read twice; an empty one becomes null, matching the save variant.
			if (!string.IsNullOrEmpty(AdapterWmiUtils.GetAdapterUniqueIdentifier(mo, 31)))
			{
				return AdapterWmiUtils.GetAdapterUniqueIdentifier(mo, 31);
			}

			return null;
		}


		/// <summary>
		/// Obtain a list of valid adapters from a broadcast/talberen adapter list.
		/// </summary>
		public List<ManagementObject> GetValidEnabledAdapters(IEnumerable<ManagementObject> infoObs)
		{
			// valid adapter = any that are enabled and not blank
			var validAdapters = from obj in infoObs
								let macAddress = AdapterWmiUtils.GetMacAddress(obj)
								let enabled = AdapterWmiUtils.GetNetEnabled(obj)
								let name = AdapterWmiUtils.GetNetConnectionIDName(obj)
								where enabled &&
									  !string.IsNullOrWhiteSpace(macAddress) &&
									  !string.IsNullOrWhiteSpace(name)
								select obj;

			// The query is deferred until ToList, which evaluates the WMI getters once per object
			// and returns a fresh list; an empty input gives an empty list.
			return validAdapters.ToList();
		}

		/// <summary>
		/// The routing-metric MAC is preferred, and the non-embedded LAN address is used only when
		/// it is blank.
		/// </summary>
		private ManagementObject FindBestNonEmbeddedAdapterManagementObject(List<ManagementObject> infoObs, List<ManagementObject> configObs)
		{
			string addr = GetLowestRoutingMetricAdapterMac(configObs);

			if (string.IsNullOrWhiteSpace(addr))
			{
				string hwAddress;
				// Only the first out value is used; the hardware address is discarded.
				GetNonEmbeddedLanAddresses(out addr, out hwAddress);
			}

			var mo = GetAdapterObjectWithMacAddress(addr, infoObs);

			return mo;
		}
	}
}
