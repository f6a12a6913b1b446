/*
 * Binds one network Io domain and its component domains into a numbered device I/O channel, with
 * device parameters attached later. AttachParameters builds each parameter's network parameter,
 * subscribes to its value updates and associates the built network parameters with the
 * parameterised domain. Updates from snapshottable parameters raise SnapshottedSettingsChanged.
 * Dispose clears event subscribers, disposes the parameters and clears parameters from the Io and
 * every component before base disposal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.IODevice.Parameter;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
	public class DeviceIO : HardwareObject
	{
		readonly Io m_netIO;
		readonly Component[] m_netComponents;
		DeviceParameter[] m_deviceParameters;
		/// <summary>
		/// Created on first access under m_syncObj, so concurrent first reads share a single
		/// container.
		/// </summary>
		public Container Components
		{
			get
			{
				lock (m_syncObj)
					return m_components ?? (m_components = new Container());
			}
		}
		
		readonly object m_syncObj = new object();
		Container m_components;
		public DeviceIO(Io netIO, params Component[] netComponents)
		{
			PriroraAssert.Assert(netIO != null, "netIO != null");
			PriroraAssert.Assert(netComponents != null, "netComponents != null");
			PriroraAssert.Assert(PriroraAssert.ForAll(netComponents, c => c != null));

			m_netIO = netIO;
			m_netComponents = netComponents;
		}

		public virtual ushort Number => NetIO.Index;

		public Io NetIO
		{
			get
			{
				PriroraAssert.Assert(m_netIO != null);

				return m_netIO;
			}
		}

		public IEnumerable<Component> NetComponents
		{
			get
			{
				PriroraAssert.Assert(m_netComponents != null);

				return m_netComponents;
			}
		}

		/// <summary>
		/// Yields the Io first, then the components in constructor order.
		/// </summary>
		public IEnumerable<Domain> NetDomains
		{
			get
			{
				PriroraAssert.Assert(NetIO != null, "NetIO != null");
				PriroraAssert.Assert(PriroraAssert.ForAll(m_netComponents, c => c != null), "PriroraAssert.ForAll(m_netComponents, c => c != null)");

				yield return NetIO;

				foreach(var netComponent in m_netComponents)
				{
					yield return netComponent;
				}
			}
		}

		public IEnumerable<DeviceParameter> DeviceParameters
		{
			get
			{
				// Before AttachParameters runs, and after disposal, this is empty.
				var parameters = m_deviceParameters ?? Enumerable.Empty<DeviceParameter>();
				PriroraAssert.Assert(PriroraAssert.ForAll(parameters, deviceParameter => deviceParameter != null));

				return parameters;
			}
		}

		public Domain ParameterisedNetDomain
		{
			get
			{
				// Exactly one component takes the parameters; with zero or, for example, two
				// components, the Io does.
				var domain = m_netComponents.Length == 1 ? (Domain)m_netComponents[0] : m_netIO;
				PriroraAssert.Assert(domain != null);

				return domain;
			}
		}

		public void AttachParameters(DeviceParameter[] deviceParameters)
		{
			PriroraAssert.Assert(deviceParameters != null, "deviceParameters != null");
			PriroraAssert.Assert(PriroraAssert.ForAll(deviceParameters, deviceParameter => deviceParameter != null), "PriroraAssert.ForAll(deviceParameters, deviceParameter => deviceParameter != null)");

			m_deviceParameters = deviceParameters;
			// Each network parameter must be built before the selection below collects them;
			// parameters whose NetParameter stays null are left out.
			foreach(var deviceParameter in m_deviceParameters)
			{
				deviceParameter.BuildNetParameter();

				deviceParameter.FormattedValueUpdated += OnParameterFormattedValueUpdated;
			}

			var netParameters = m_deviceParameters.Select(p => p.NetParameter).WhereNotNull().ToArray();
			ParameterisedNetDomain.AssociateParameters(netParameters);
		}

		void OnParameterFormattedValueUpdated(object sender, EventArgs args)
		{
			// The sender must be a DeviceParameter, or the cast throws.
			DeviceParameter deviceParameter = (DeviceParameter)sender;

			if(deviceParameter.IsSnapshottable)
			{
				RaiseSnapshottedSettingsChanged();
			}
		}

		public virtual void PushComponentName(string name)
		{
			var targetDomain = ParameterisedNetDomain;

			// An Io with exactly one subdomain is named itself, overriding the single-component
			// choice above.
			if (NetIO?.SubDomains != null && NetIO.SubDomains.Count() == 1)
			{
				targetDomain = NetIO;
			}

			if (targetDomain == null) return;

			targetDomain.Name = name;
		}

		public event EventHandler SnapshottedSettingsChanged;

		void RaiseSnapshottedSettingsChanged()
		{
			var eventHandler = SnapshottedSettingsChanged;

			if (eventHandler != null)
			{
				eventHandler(this, EventArgs.Empty);
			}
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					SnapshottedSettingsChanged = null;
					SettingsChanged = null;

					if (m_deviceParameters != null)
					{
						foreach (var deviceParameter in m_deviceParameters)
						{
							deviceParameter.Dispose();
						}

						m_deviceParameters = null;
					}

					NetIO.ClearParameters();
					foreach (var component in NetComponents)
					{
						component.ClearParameters();
					}
				}
			}
			finally
			{
				// Base disposal runs even when parameter disposal or clearing throws.
				base.Dispose(disposing);
			}
		}

		public override string ToString()
		{
			var netIO = NetIO;
			var netComponents = NetComponents;

			return netIO == null || netComponents == null ? "Detached device I/O" : $"{netIO.IOStyle} \"{netIO.Name}\"";
		}

		public event EventHandler<SettingsEventArgs> SettingsChanged;

		public void OnSettingsChanged(SettingsEventArgs e)
		{
			// SettingsIndex is zero-based: Number 1 gives 0, while Number 0 gives -1 because the
			// subtraction is done as int.
			e.SettingsIndex = Number - 1;

			var settingsChange = SettingsChanged;

			if (settingsChange != null)
			{
				settingsChange(this, e);
			}
		}
	}
}
