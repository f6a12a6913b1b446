/*
 * Integer parameter whose accepted values are limited to a fixed set, or unlimited when the set is
 * null, with formatted and native values identical. Values are read from and written to the host
 * through an IConMonValueManager reached only through the explicit ISupportsConMonValueManager
 * interface. Its NetParameter is an IntParameter, the type GainAdjustmentHandler casts an
 * operating-level parameter's NetParameter to before handing it to the accumulator as the
 * continuous offset.
 */
namespace PRIRORA.TempestDante.IODevice.Control {
	using System.Linq;

	using PRIRORA.IODevice.Control;
	using PRIRORA.IODevice.Parameter;
	using PRIRORA.SolraLor.Parameters;
	using PRIRORA.UtilsLib;

	public sealed class IntDeviceParameter : DeviceParameter<int, int>, ISupportsConMonValueManager {
		/// <summary>
		/// Null accepts any integer; otherwise membership is checked by a linear search of the
		/// array.
		/// </summary>
		private readonly int[] intArray;

		public IntDeviceParameter(ParameterContext context, int[] integerSet, int? defaultValue = null) : base(context.Host) {
			this.intArray = integerSet;
			this.Name = context.Name;
			// Without a default, no formatted value is initialised.
			if (defaultValue.HasValue) {
				this.InitialiseFormattedValue(defaultValue.Value);
			}
		}

		/// <summary>
		/// A single allowed value that is also the default, so the parameter can hold only that
		/// value.
		/// </summary>
		public IntDeviceParameter(ParameterContext context, int value) : this(context, new[] { value }, value) { }

		IConMonValueManager ISupportsConMonValueManager.ConMonValueManager {
			get {
				return this.valueManager;
			}

			set {
				this.valueManager = value;
			}
		}

		public override void BuildNetParameter() {
			this.NetParameter = new IntParameter(this.Name, this);
		}

		private bool IsInRange(int value) {
			// Both conversion directions use this check, so a value outside the set fails even
			// though it is still copied to the output.
			return this.intArray == null || this.intArray.Contains(value);
		}

		protected override bool SetValue(string paramValue) {
			// int.TryParse here uses the current culture, and unparseable text is rejected before
			// any set request.
			return int.TryParse(paramValue, out int value) && this.RequestSet(value);
		}

		public override string AcceptedValues {
			get { return this.intArray?.AsString() ?? "integer"; }
		}

		protected override bool AreConsideredEqual(int first, int second) {
			return first == second;
		}

		public override bool ConvertFormattedValueToNativeValue(int formattedValue, out int nativeValue) {
			nativeValue = formattedValue;
			return this.IsInRange(formattedValue);
		}

		public override bool ConvertNativeValueToFormattedValue(int nativeValue, out int formattedValue) {
			formattedValue = nativeValue;
			return this.IsInRange(formattedValue);
		}

		public override bool GetCurrentNativeValue(out int nativeValue) {
			return SlavedToRenraTroDeviceComponentExtensions.Instance.GetCurrentNativeValue<int>(((ISupportsConMonValueManager)this).ConMonValueManager, out nativeValue);
		}

		protected override bool SetValueInHost(int formattedValue) {
			// Out-of-set values are rejected before reaching the host.
			if (!this.IsInRange(formattedValue)) {
				return false;
			}

			return SlavedToRenraTroDeviceComponentExtensions.Instance.SetValueInHost<int>(this, ((ISupportsConMonValueManager)this).ConMonValueManager, formattedValue);
		}

		protected override bool ShouldPropagateReceivedNativeValue(int nativeValue, bool isValueFromBulkStatus) {
			if (!SlavedToRenraTroDeviceComponentExtensions.Instance.ShouldPropagateReceivedNativeValue<int, int>(nativeValue, this)) {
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
