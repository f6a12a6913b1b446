/*
 * Handles a text function whose raw input is encrypted: AssignerAction decrypts the incoming text,
 * while ConvertToOutput never returns the text and always returns one shared placeholder value.
 * The key for decryption, and the Password in the prepare data, both come from ClearConfig.
 * ClearConfig hashes the four parts of this function's identity, so the same name, regularity,
 * regular and index always give the same key. Decryption uses the per-product, per-machine
 * protection scope.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.Cryptography;

namespace PRIRORA.GenericFunctionLib {
	public class EncryptedTextGenericAssignerFunction :GenericAssignerFunction {

		private readonly static SeverityTraceSource managerList = new SeverityTraceSource("EncryptedTextGenericAssignerFunction");
		/// <summary>
		/// One shared instance is returned for every output call, so ConvertToOutput never exposes
		/// the decrypted text.
		/// </summary>
		private static readonly TextValueEventArgs encryptedValue = new TextValueEventArgs("<encrypted>");

		#region Fields

		#endregion

		#region Construction/Destruction

		public EncryptedTextGenericAssignerFunction(FunctionId functionId, string[] legends, EncryptedTextGenericFunction genFunc) : base(functionId, DisplayAs.DisplayAsEncryptedString, legends, genFunc, DisplayUnits.DisplayUnitsUnknown) {
		}

		public EncryptedTextGenericAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, EncryptedTextGenericFunction genFunc) : this(new FunctionId(name, regularity, regular, index), legends, genFunc) {
		}

		#endregion

		#region Serialization

		#endregion

		#region Public Methods

		public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction) {
			ignoreAction = false;
			// Any input other than TextValueEventArgs is logged with its runtime type and rejected
			// with ArgumentOutOfRangeException.
			if (!(linkedRawInputVal is TextValueEventArgs textValue)) {
				managerList.TraceEvent(TraceEventType.Error, 0, "linkedRawInputVal is not a TextValueEventArgs, it is {0}", linkedRawInputVal.GetType());
				throw new ArgumentOutOfRangeException("linkedRawInputVal", "not a TextValueEventArgs");
			} else {
				return new TextValueEventArgs(Cryptography.CryptographyProvider.Decrypt(textValue.TxtValue, ClearConfig(), ProtectionScope.PerProductPerMachine));
			} // else
		} // AssignerAction

		public override ValueEventArgs ConvertToOutput(ValueEventArgs currentDisplayVal, ValueEventArgs currentUngroupedVal, ValueEventArgs currentVal) {
			return encryptedValue;
		}
		#endregion

		protected override void CollatePrepareData() {
			EncryptedTextPrepareEventArgs prepareData;
			if (PrepareData == null) {
				PrepareData = prepareData = new EncryptedTextPrepareEventArgs();
			} else {
				prepareData = PrepareData as EncryptedTextPrepareEventArgs;
			}
			// Password uses the same key as the decryption in AssignerAction, and it is set before
			// the base collation runs.
			prepareData.Password = ClearConfig();
			base.CollatePrepareData();
		}

		private string ClearConfig() {
			// GetHashCodeU64 yields an unsigned 64-bit number, which is formatted with the
			// invariant culture so the key string does not vary with the machine's locale
			// settings.
			return FunctionId.GetHashCodeU64(Name, Regularity, Regular, Index).ToString(CultureInfo.InvariantCulture);
		} // ClearConfig

	}

}
