using System;
using System.Diagnostics;
using PRIRORA.TempestDante.Ownership;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.JalveVik.Ownership;

namespace PRIRORA.TempestDante.IODevice.Ownership
{
	/// <summary>
	/// Adjusts the read-only status of IO parameters that the Ownership target's domain encapsulates.
	/// </summary>
	public class LocalOwnershipEnforcer : HardwareObject
	{
		private static readonly TraceSource debug
			= new SeverityTraceSource("TempestDante.IODevice.Ownership.LocalOwnershipEnforcer");
		private IOwnershipContext ownershipContext;

		/// <summary>
		/// Initializes a new instance of the <see cref="LocalOwnershipEnforcer"/> class.
		/// </summary>
		/// <param name="ownershipContext">The ownership context.</param>
		public LocalOwnershipEnforcer(IOwnershipContext ownershipContext)
		{
			// Stored before the handlers are attached and UpdateReadOnlyStatus runs, since both
			// read it.
			this.ownershipContext = ownershipContext;
			// Either a configured name change or a new ownership state can flip LocalHostIsOwner,
			// so both trigger a recompute.
			ConfiguredOwnershipProvider.Instance.OwnershipNameChanged += this.HandleOwnershipNameChanged;
			this.OwnershipContext.LocalOwnershipStateParameter.ValueUpdated += this.HandleValueUpdated;
			// Applies read-only status at once instead of waiting for the first event.
			this.UpdateReadOnlyStatus();
		}

		/// <summary>
		/// Gets the ownership context.
		/// </summary>
		public IOwnershipContext OwnershipContext => this.ownershipContext;

		private void UpdateReadOnlyStatus()
		{
			IOwnershipContext context = this.OwnershipContext;
			// Null after Dispose; events still arriving then are ignored.
			if (context == null)
			{
				return;
			}
			bool updateToAllow = context.LocalHostIsOwner;
			bool hostReadOnly = !updateToAllow;
			// Owner pushes its values down to the device; non-owner takes values from the device
			// instead.
			PropagationPolicy propagationPolicy = updateToAllow ? PropagationPolicy.Default : PropagationPolicy.AlwaysAccept;
			debug.TraceEvent(
				TraceEventType.Information,
				0,
				"{0} applying read-only status {1} and propagation policy {2}.",
				this,
				hostReadOnly,
				propagationPolicy);
			foreach (var parameter in context.ParametersSubjectToOwnership)
			{
				// Read-only is applied before the policy and refresh, so IsReadOnly below reflects
				// this update.
				parameter.UpdateReadOnly(this, hostReadOnly, false);
				parameter.PropagationPolicy = propagationPolicy;
				// A parameter can stay read-only for other reasons, so the native value is
				// refreshed only if it became writable.
				if (!parameter.IsReadOnly)
				{
					parameter.RefreshNativeValue();
				}
			}
		}

		private void HandleOwnershipNameChanged(object sender, EventArgs e) => this.UpdateReadOnlyStatus();

		private void HandleValueUpdated(object sender, ParameterValueUpdatedEventArgs<OwnershipState> e) =>
			this.UpdateReadOnlyStatus();

		/// <summary>
		/// A string that represents the current object.
		/// </summary>
		/// <returns>
		/// A string that represents the current object.
		/// </returns>
		public override string ToString() => string.Format("LocalOwnershipEnforcer [{0}]", this.OwnershipContext);

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// The handlers attached in the constructor are detached and the context is
					// cleared.
					ConfiguredOwnershipProvider.Instance.OwnershipNameChanged -= this.HandleOwnershipNameChanged;
					if (this.ownershipContext != null)
					{
						this.ownershipContext.LocalOwnershipStateParameter.ValueUpdated -= this.HandleValueUpdated;
					}
					this.ownershipContext = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
