using System;
using System.Diagnostics;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.Severity;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.ProjectLib;
using PRIRORA.TempestDante.Ownership;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.JalveVik.Ownership;

namespace PRIRORA.TempestDante.IODevice.Ownership.Control
{
	/// <summary>
	/// A device parameter that facilitates control of ownership of an PRIRORA IO device.
	/// </summary>
	public sealed class LocalOwnershipStateDeviceParameter :
		DeviceParameter<Owner, OwnershipState>,
		ISupportsConMonValueManager
	{
		private static readonly SeverityTraceSource debug =
			new SeverityTraceSource("LocalOwnershipStateDeviceParameter", SourceLevels.Information);
		private static readonly string acceptedValues;
		private IConMonValueManager conMonValueManager;

		/// <summary>
		/// Initializes static members of the <see cref="LocalOwnershipStateDeviceParameter"/> class.
		/// </summary>
		static LocalOwnershipStateDeviceParameter()
		{
			// Lists all OwnershipState names for AcceptedValues.
			acceptedValues = Enum.GetNames(typeof (OwnershipState)).AsString(false);
			Parameter.AddKnownTypes(typeof (EnumParameter<OwnershipState>));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LocalOwnershipStateDeviceParameter"/> class.
		/// </summary>
		/// <param name="context">The context.</param>
		public LocalOwnershipStateDeviceParameter(ParameterContext context)
			: base(context.Host)
		{
			// A configured name change alters which owner counts as local, so the current native
			// value is converted again.
			ConfiguredOwnershipProvider.Instance.OwnershipNameChanged += this.HandleOwnershipNameChanged;
			this.Name = context.Name;
		}

		private void HandleOwnershipNameChanged(object sender, EventArgs e)
		{
			if (this.GetCurrentNativeValue(out var currentNativeValue))
			{
				// Reprocesses the value already held, so the state can switch between LocalHost
				// and OtherHost without new device data.
				this.ProcessNativeValue(currentNativeValue, false);
			}
		}

		IConMonValueManager ISupportsConMonValueManager.ConMonValueManager
		{
			get => this.conMonValueManager;
			set => this.conMonValueManager = value;
		}

		/// <summary>
		/// Builds and assigns the NetParameter instance.
		/// </summary>
		public override void BuildNetParameter() =>
			this.NetParameter = new EnumParameter<OwnershipState>(this.Name, this);

		/// <summary>
		/// Determines whether the specified formatted value should be used to update this device's status.
		/// </summary>
		/// <param name="value">The formatted value.</param>
		/// <returns>
		///   <c>true</c> if the value should be use to save and propagate reading of the current state of the device; otherwise, <c>false</c>.
		/// </returns>
		protected override bool ShouldApplySnapshot(OwnershipState value)
		{
			if (!base.ShouldApplySnapshot(value))
			{
				return false;
			}
			// Only a LocalHost reading is applied as a snapshot; every other state is rejected
			// here.
			if (value != OwnershipState.LocalHost)
			{
				return false;
			}
			// Before any confirmed value, LocalHost is accepted unconditionally.
			if (!this.ReceivedAnyConfirmedValue)
			{
				return true;
			}
			// With the WithOwnershipOverride load argument, LocalHost may also replace a confirmed
			// OtherHost.
			bool withOwnershipOverride =
				Singleton<Project>.Instance?.Server?.HasLoadArgument("WithOwnershipOverride") ?? false;
			var allowedConfirmedValues =
				new System.Collections.Generic.List<OwnershipState>
				{
					OwnershipState.Unowned, OwnershipState.Unknown
				};
			if (withOwnershipOverride)
			{
				allowedConfirmedValues.Add(OwnershipState.OtherHost);
			}
			return allowedConfirmedValues.Contains(this.ConfirmedFormattedValue);
		}

		protected override bool SetValue(string paramValue) {
			// Unparsable text fails without a request; parsing is case-sensitive.
			return Enum.TryParse(paramValue, out OwnershipState value) && this.RequestSet(value);
		}

		public override string AcceptedValues => acceptedValues;

		protected override bool AreConsideredEqual(OwnershipState first, OwnershipState second) => first == second;

		public override bool ConvertFormattedValueToNativeValue(OwnershipState formattedValue, out Owner nativeValue)
		{
			switch (formattedValue)
			{
				case OwnershipState.Unowned:
					// Owner.None is the native value for releasing ownership.
					nativeValue = Owner.None;
					return true;
				case OwnershipState.LocalHost:
					nativeValue = LocalHostOwnership.Instance.BuildOwner();
					// Fails when the local owner cannot be built, e.g. no ConMon client or an
					// invalid name.
					return nativeValue != null;
				case OwnershipState.OtherHost:
				case OwnershipState.Unknown:
					// These states cannot be requested; there is no native owner for them.
					nativeValue = null;
					return false;
				default:
					throw new ArgumentOutOfRangeException(nameof(formattedValue));
			}
		}

		public override bool ConvertNativeValueToFormattedValue(Owner nativeValue, out OwnershipState formattedValue)
		{
			debug.TraceEvent(TraceEventType.Verbose, 0, "Received Owner: {0}", nativeValue);
			// A null owner reports failure while still giving Unowned as output.
			if (nativeValue == null)
			{
				formattedValue = OwnershipState.Unowned;
				return false;
			}
			// Owner.None maps to Unowned, matching the bulk-status check in
			// ShouldPropagateReceivedNativeValue.
			if (nativeValue.Equals(Owner.None))
			{
				formattedValue = OwnershipState.Unowned;
			}
			else
			{
				Owner localHost = LocalHostOwnership.Instance.BuildOwner();
				debug.TraceEvent(TraceEventType.Verbose, 0, "Local Owner: {0}", localHost);
				// Mismatch detail is computed only when warnings would be traced.
				if (localHost != null && debug.Switch.ShouldTrace(TraceEventType.Warning))
				{
					bool idMismatch = !nativeValue.Id.Equals(localHost.Id);
					bool nameMismatch = !nativeValue.Name.Equals(localHost.Name);
					// Warns only when exactly one of ID and name differs; both differing is an
					// ordinary other host.
					if (idMismatch != nameMismatch)
					{
						string matchType = idMismatch ? "on ID" : "on Name";
						string mismatch = idMismatch
							? string.Format("{0} != {1}", nativeValue.Id, localHost.Id)
							: string.Format("{0} != {1}", nativeValue.Name, localHost.Name);
						debug.TraceEvent(
							TraceEventType.Warning,
							0,
							"Ownership Mismatch {0}: {1}",
							matchType,
							mismatch);
					}
				}
				// A null local owner makes every real owner OtherHost.
				formattedValue = nativeValue.Equals(localHost) ? OwnershipState.LocalHost : OwnershipState.OtherHost;
			}
			return true;
		}

		public override bool GetCurrentNativeValue(out Owner nativeValue) =>
			SlavedToRenraTroDeviceComponentExtensions.Instance.GetCurrentNativeValue(
				this.conMonValueManager,
				out nativeValue);

		protected override bool SetValueInHost(OwnershipState formattedValue)
		{
			if (!this.ConvertFormattedValueToNativeValue(formattedValue, out Owner owner))
			{
				return false;
			}
			// Asserts owner is non-null; Unowned gives Owner.None, so that message reads as
			// release.
			this.ReportRequest(owner);
			bool success =
				SlavedToRenraTroDeviceComponentExtensions.Instance.SetValueInHost<Owner>(
					this,
					this.conMonValueManager,
					owner);
			if (!success)
			{
				debug.TraceEvent(
					TraceEventType.Warning,
					0,
					"Failed to submit request to change ownership state of {0} to {1}.",
					this.Host,
					owner);
			}
			return success;
		}

		protected override bool ShouldPropagateReceivedNativeValue(Owner nativeValue, bool isValueFromBulkStatus)
		{
			if (!
				SlavedToRenraTroDeviceComponentExtensions.Instance.ShouldPropagateReceivedNativeValue<Owner, OwnershipState
					>(nativeValue, this))
			{
				return false;
			}
			// Only for bulk status after a value was set, to hide the intermediate states
			// described below.
			if (isValueFromBulkStatus && this.HasSetFormattedValue)
			{
				OwnershipState formattedValue = nativeValue.Equals(Owner.None)
					? OwnershipState.Unowned
					: (nativeValue.Equals(LocalHostOwnership.Instance.BuildOwner())
						? OwnershipState.LocalHost
						: OwnershipState.OtherHost);
				// The below tries to hide the effects of the ownership killing/clearing behavior from the Composer user
				// by preventing the display of the additional Not Owned or Unowned state from comping in so quickly after the app asserts
				// the request of Unowned or Local Host state in the IO device (ownership genuinely changes in 2 steps -
				// ownership killing followed by the gaining of ownership, like a session reservation change).
				// If the value received by the driver is of the type that is only sent to the driver during the killing period...
				if (formattedValue == OwnershipState.Unowned)
				{
					// and the value we are currently trying to display is the current request...
					if (this.FormattedValue == OwnershipState.LocalHost)
					{
						// don't show it now, to prevent it from flickering in the user interface during the killing period.
						return false;
					}
				}
				// Similarly, if the value received by the driver is the value that's not requested at all...
				if (formattedValue == OwnershipState.LocalHost && this.FormattedValue == OwnershipState.Unowned)
				{
					// don't show it, to match the point above.
					return false;
				}
			}
			return base.ShouldPropagateReceivedNativeValue(nativeValue, isValueFromBulkStatus);
		}

		/// <summary>
		/// Gets a value indicating whether the current requested value of this parameter was set via a dependency thread.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if the current requested value is from a dependency thread; otherwise, <c>false</c>.
		/// </value>
		protected override bool IsFormattedValueSetViaDependency =>
			SlavedToRenraTroDeviceComponentExtensions.Instance.GetCurrentRequestedValueIsFromDependencyThread(
				this.conMonValueManager,
				null);

		private void ReportRequest(Owner owner)
		{
			PriroraAssert.Assert(owner != null, "owner != null");
			// Owner.None is assumed to carry OwnerId.None, so release requests are told apart by
			// ID.
			string requestDescription = owner.Id != OwnerId.None ? "Making local host the owner" : "Releasing ownership";
			debug.TraceEvent(
				TraceEventType.Information,
				0,
				"{0} of {1}.",
				requestDescription,
				this.Host);
		}

		/// <summary>
		/// Provides a means to create instances of <see cref="LocalOwnershipStateDeviceParameter"/>.
		/// </summary>
		public sealed class Factory :
			ParameterFactory
		{
			/// <summary>
			/// Builds a new instance of the <see cref="LocalOwnershipStateDeviceParameter"/> class.
			/// </summary>
			/// <param name="context">The context.</param>
			/// <param name="behaviours">Specifies behaviours. No behaviours are implemented for this class</param>
			/// <returns>
			/// The built instance of the parameter.
			/// </returns>
			protected override DeviceParameter Build(ParameterContext context, params object[] behaviours) =>
				new LocalOwnershipStateDeviceParameter(context);
		}
	}
}
