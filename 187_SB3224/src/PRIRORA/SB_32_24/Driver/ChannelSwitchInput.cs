using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik.Annotations;

namespace PRIRORA.SB_32_24.Driver
{
	/// <summary>
	/// A mono analogue input whose single switchable parameter enables or disables the channel,
	/// with snapshots and a local ownership enforcer.
	/// </summary>
	public class ChannelSwitchInput : DanteDeviceIO<ChannelSwitchInputParameterId>
	{
		#region Instance Management
		
		/// <summary>
		/// Public, unlike the channel drivers, so callers make one instance per channel number.
		/// </summary>
		public ChannelSwitchInput(Slot slot, int number)
			: base(new DeviceIODomainsBuilder(slot, number, 1, IoStyle.Input, Signals.Audio, 1))
		{
		}

		#endregion
		
		#region Public Members

		public BoolDeviceParameter<bool> EnabledParameter
		{
			 get {return GetDeviceParameter<SwitchDeviceParameter>(ChannelSwitchInputParameterId.Enable);}
		}

		protected override string ParameterNamePrefix
		{
			get {return "SB_32_24.ChannelSwitch.";}
		}

		/// <summary>
		/// Puts the parameters marked SubjectToOwnership under the device's local ownership state.
		/// </summary>
		public void BuildLocalOwnershipEnforcer(LocalOwnershipStateDeviceParameter ownershipState)
		{
			ownershipEnforcer = new LocalOwnershipEnforcer(new OwnershipContext(
				NetDomains,
				ownershipState,
				AttributeHelpers.GetFromEnumEntries<ChannelSwitchInputParameterId, SubjectToOwnershipAttribute>()
					.Where(entry => entry.Value != null)
					.Select(entry => GetDeviceParameter<DeviceParameter>(entry.Key))
					.WhereNotNull()));
		}
		
		#endregion
		
		#region Instance State

		public override SeverityTraceSource Trace
		{
			get {return traceSource;}
		}

		#endregion
	
		#region Static Resources

		// Defining/initialising the trace as shown ensures that it will appear under that name in the trace files.
		private static readonly SeverityTraceSource traceSource =
			new SeverityTraceSource("SB_32_24.Driver.ChannelSwitchInput");

		#endregion

		#region Components

		#region Internal Components

		private LocalOwnershipEnforcer ownershipEnforcer;
		
		#endregion
		
		
		/// <summary>
		/// Releases all resource used by this <see cref="ChannelSwitchInput"/> object.
		/// </summary>
		/// <param name="disposing">True if called by
		/// <see cref="System.IDisposable.Dispose"/>; false if called as part of the object destructor
		/// process.</param>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// The ownership enforcer is only released on an explicit dispose, not from the
					// finalizer.
					ownershipEnforcer?.Dispose();
				}
			}
			finally
			{
				// In a finally block so the base class is still disposed when releasing the
				// enforcer throws.
				base.Dispose(disposing);
			}
		}

		#endregion
	}
}
