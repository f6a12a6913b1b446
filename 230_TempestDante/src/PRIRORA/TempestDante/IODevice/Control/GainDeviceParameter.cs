/*
 * Gain parameter whose native value is read from and written to the host through an
 * IConMonValueManager, held privately and reachable only through the explicit
 * ISupportsConMonValueManager interface. Range, native offset and conversions come from
 * DecibelValueDeviceParameter, while host access, propagation checks and the dependency-thread
 * flag are delegated to SlavedToRenraTroDeviceComponentExtensions.Instance.
 */
namespace PRIRORA.TempestDante.IODevice.Control {
	using PRIRORA.IODevice.Control;
	using PRIRORA.IODevice.Parameter;
	using PRIRORA.SolraLor.Parameters;

	[ParameterType(typeof(GainParameter))]
	public sealed class GainDeviceParameter : DecibelValueDeviceParameter, ISupportsConMonValueManager {
		public GainDeviceParameter(ParameterContext context, DecibelRange range, float? initialValue = null, float nativeOffset = 0) : base(context, range, initialValue, nativeOffset) { }

		/// <summary>
		/// The value manager is assigned from outside; until then the field is null and that null
		/// is what the host calls receive.
		/// </summary>
		IConMonValueManager ISupportsConMonValueManager.ConMonValueManager {
			get { return this.valueManager; }
			set { this.valueManager = value; }
		}

		public override void BuildNetParameter() {
			this.NetParameter = new FloatGainParameter(this.Name, this, this.Range);
		}

		protected override bool AreConsideredEqual(float first, float second) {
			return DecibelUtils.GainsAreConsideredEqual(first, second);
		}

		public override bool GetCurrentNativeValue(out float nativeValue) {
			return SlavedToRenraTroDeviceComponentExtensions.Instance.GetCurrentNativeValue<float>(((ISupportsConMonValueManager)this).ConMonValueManager, out nativeValue);
		}

		protected override bool SetValueInHost(float formattedValue) {
			// A value that cannot be converted to native form is rejected before anything reaches
			// the host.
			if (!this.ConvertFormattedValueToNativeValue(formattedValue, out float nativeValue)) {
				return false;
			}

			return SlavedToRenraTroDeviceComponentExtensions.Instance.SetValueInHost<float>(this, ((ISupportsConMonValueManager)this).ConMonValueManager, nativeValue);
		}

		protected override bool ShouldPropagateReceivedNativeValue(float nativeValue, bool isValueFromBulkStatus) {
			// A received native value propagates only when both the host extension and the base
			// class accept it.
			if (!SlavedToRenraTroDeviceComponentExtensions.Instance.ShouldPropagateReceivedNativeValue<float, float>(nativeValue, this)) {
				return false;
			}

			return base.ShouldPropagateReceivedNativeValue(nativeValue, isValueFromBulkStatus);
		}

		protected override bool IsFormattedValueSetViaDependency {
			get { return SlavedToRenraTroDeviceComponentExtensions.Instance.GetCurrentRequestedValueIsFromDependencyThread(((ISupportsConMonValueManager)this)?.ConMonValueManager); }
		}

		private IConMonValueManager valueManager;
	}
}
