/*
 * Decides whether this adapter's IPv4 subnet overlaps a higher-priority adapter's subnet and
 * pushes the result into the adapter's config. Other adapters' settings arrive through
 * PriorityAdapterIpSettingsChanged and are cached. This adapter's own settings come from the
 * config found by UpdateAdapterConfiguration, whose IpSettingsChanged event also triggers a
 * recheck. Both paths run UpdateClashStatus under one lock, and every check stops early until a
 * config is held.
 */
namespace PRIRORA.NetworkUtils.Platform
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Net;
	using global::PRIRORA.NetworkTypes;
	using global::PRIRORA.Severity;
	using UtilsLib;

	/// <summary>
	///   Methods and properties related to IP subnet monitoring/reporting.
	/// </summary>
	public class AdapterSubnetValidation
	{
		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(AdapterSubnetValidation), SourceLevels.Information);
		private readonly object m_lock = new object();
		/// <summary>
		/// Latest settings per higher-priority adapter, keyed by the caller's id plus the adapter
		/// id; entries are only added or overwritten, never removed here.
		/// </summary>
		private readonly Dictionary<Tuple<string, NetAdapterId>, IpSettings> m_higherPriorityAdapterIpInfos = new Dictionary<Tuple<string, NetAdapterId>, IpSettings>();

		private AdapterConfig m_adapterConfig;
		private string m_adapterUniqueIdentifier;
		private string m_subnetValidationMessage = string.Empty;
		private bool m_subnetValidationState;

		public AdapterSubnetValidation(NetAdapterId id) { Id = id; }

		/// <summary>
		/// While no config is held an add is ignored, and a later config swap leaves existing
		/// handlers on the old config.
		/// </summary>
		public event EventHandler<TextValueEventArgs> IpSubnetIsClashingChange
		{
			add { if (m_adapterConfig != null) m_adapterConfig.IpSubnetIsClashingChange += value; }
			remove { if (m_adapterConfig != null) m_adapterConfig.IpSubnetIsClashingChange -= value; }
		}

		/// <summary>
		///   Gets a user-displayable subnetValidationMessage.
		/// </summary>
		public string SubnetValidationMessage { get { return m_subnetValidationMessage; } }

		/// <summary>
		///   Gets a value indicating whether the subnet clashes with a higher priority adapter.
		/// </summary>
		public bool SubnetValidationState { get { return m_subnetValidationState; } }

		public NetAdapterId Id { get; private set; }

		/// <summary>
		///   Gets a value indicating whether the IP has been assigned to multiple enabled adapters.
		/// </summary>
		public bool IpSubnetIsClashing { get { return m_adapterConfig?.IpSubnetIsClashing ?? false; } }

		/// <summary>
		/// Rechecks at once so that a changed higher-priority address takes effect without waiting
		/// for this adapter's own settings to change.
		/// </summary>
		public void PriorityAdapterIpSettingsChanged(string id, NetAdapterId netAdapterId, IpSettings ipSettings)
		{
			lock (m_lock)
			{
				s_trace.TraceEvent(TraceEventType.Verbose, 0, $"PriorityAdapterIpSettingsChanged changed for {id}({netAdapterId}) to {ipSettings.IpAddr}");
				var tuple = new Tuple<string, NetAdapterId>(id, netAdapterId);
				m_higherPriorityAdapterIpInfos[tuple] = ipSettings;
				UpdateClashStatus();
			}
		}

		/// <summary>
		///   Updates the config when the adapter changes.
		/// </summary>
		/// <param name="adapterUniqueIdentifier">identifies the adapter uniquely, e.g. Name + MAC address.</param>
		/// <returns>true, if a new adapter configuration was found and requires logging.</returns>
		public bool UpdateAdapterConfiguration(string adapterUniqueIdentifier)
		{
			// A failed lookup leaves the stored identifier unchanged, so a repeat call with the
			// same new identifier retries the lookup.
			if (string.Equals(m_adapterUniqueIdentifier, adapterUniqueIdentifier)) return false;

			lock (m_lock)
			{
				if (m_adapterConfig != null) m_adapterConfig.IpSettingsChanged -= OnIpSettingsChanged;
				m_adapterConfig = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(adapterUniqueIdentifier);
				if (m_adapterConfig == null)
				{
					s_trace.TraceEvent(TraceEventType.Warning, 0, "UpdateAdapterConfiguration: {0} adapter configuration is null", Id);
					return false;
				}

				// Clash status is not recomputed here; it follows the next settings event or
				// priority update.
				m_adapterUniqueIdentifier = m_adapterConfig.UniqueIdentifier;
				m_adapterConfig.IpSettingsChanged += OnIpSettingsChanged;
				return true;
			}
		}

		private void SetSubnetClashingStatus(bool state, string otherId, string otherIp)
		{
			if (m_adapterConfig == null)
			{
				s_trace.TraceEvent(TraceEventType.Warning, 0, "SetSubnetClashingStatus: impossible to set subnet clash status, adapter configuration is null for {0}", Id);
				return;
			}

			var msg = string.Empty;
			// The message stays empty unless a clash is reported with a non-empty other id.
			if (state && !string.IsNullOrEmpty(otherId))
				msg = $"{Id} IP settings clash with {otherId}";
			m_subnetValidationState = state;
			m_subnetValidationMessage = msg;
			m_adapterConfig.SetSubnetClashStatus(state, msg);
		}

		private void OnIpSettingsChanged(object sender, IpSettingsChangeEventArgs e)
		{
			lock (m_lock)
				UpdateClashStatus();
		}

		/// <summary>
		/// Both callers hold m_lock when they call this; exceptions are logged and swallowed, so a
		/// failed check leaves the last recorded state in place.
		/// </summary>
		private void UpdateClashStatus()
		{
			try
			{
				if ((m_adapterConfig == null) || (m_adapterConfig.CurrentIpSettings == null))
				{
					s_trace.TraceEvent(TraceEventType.Warning, 0, "UpdateClashStatus: adapter configuration is null for {0}", Id);
					return;
				}

				var ourSettings = m_adapterConfig.CurrentIpSettings;
				s_trace.TraceEvent(TraceEventType.Verbose, 0, $"UpdateClashStatus called for {Id} with address {ourSettings.IpAddr}");

				if (!ourSettings.IpAddr.Equals(@"0.0.0.0") && !ourSettings.IpAddr.Equals(IPAddress.Loopback.ToString()))
				{
					// Dictionary order is undefined, so when several adapters clash, which one
					// gets named is not fixed; an empty cache falls through to clearing the state.
					foreach (var idToIpInfo in m_higherPriorityAdapterIpInfos)
					{
						s_trace.TraceEvent(TraceEventType.Verbose, 0, $"UpdateClashStatus checking {idToIpInfo.Key} IP={idToIpInfo.Value.IpAddr}");
						if (IpInfoIsValid(ourSettings, idToIpInfo.Value) && IpSubnetClashes(ourSettings, idToIpInfo.Value))
						{
							var clashMsg = $"IP address {ourSettings.IpAddr} of {m_adapterConfig.ConnectionName} clashes with {idToIpInfo.Value.IpAddr} of {idToIpInfo.Key}";
							s_trace.TraceEvent(TraceEventType.Warning, 0, clashMsg);
							SetSubnetClashingStatus(true, idToIpInfo.Key.Item2.ToString(), idToIpInfo.Value.IpAddr);
							return;
						}
					}

					SetSubnetClashingStatus(false, null, null);
				}
				else
					SetSubnetClashingStatus(false, null, null);
			}
			catch (Exception ex)
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, $"UpdateClashStatus threw {ex}");
			}
		}

		private bool IpSubnetClashes(IpSettings ourSettings, IpSettings theirIpSettings)
		{
			var ourIp = IpAddressUtils.IpAddressStrToHexWord(ourSettings.IpAddr);
			var ourNm = IpAddressUtils.IpAddressStrToHexWord(ourSettings.NetMask);
			var otherIp = IpAddressUtils.IpAddressStrToHexWord(theirIpSettings.IpAddr);
			var otherNm = IpAddressUtils.IpAddressStrToHexWord(theirIpSettings.NetMask);
			// An unreadable mask reads as 0, which would match every network
			if (ourNm == 0 || otherNm == 0) return false;

			var mask = Math.Min(ourNm, otherNm);
			var ourNetId = ourIp & mask;
			var otherNetId = otherIp & mask;

			return ourNetId.Equals(otherNetId);
		}

		private bool IpInfoIsValid(IpSettings ourSettings, IpSettings theirIpSettings)
		{
			// Not valid if the adapter is disabled
			if (!ourSettings.IpEnabled || !theirIpSettings.IpEnabled) return false;

			// Not valid if the IP address is not set
			if (string.IsNullOrWhiteSpace(ourSettings.IpAddr) || string.IsNullOrWhiteSpace(theirIpSettings.IpAddr)) return false;
			if (ourSettings.IpAddr.Equals(@"0.0.0.0") || theirIpSettings.IpAddr.Equals(@"0.0.0.0")) return false;

			// Not valid if the net mask is not set
			if (string.IsNullOrWhiteSpace(ourSettings.NetMask) || string.IsNullOrWhiteSpace(theirIpSettings.NetMask)) return false;

			return true;
		}
	}
}
