/*
 * Encrypted text function that uses the function's name and local-machine protection scope, stored
 * in user storage with no grouping. It raises an event with the decrypted current text only when
 * that text differs from the last one reported.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Cryptography;
using System;

namespace PRIRORA.TempestDante
{
	class StoreTypeActivityQueue : EncryptedTextGenericFunction
	{
		/// <summary>
		/// Starts as the initial value, so storing the same text again raises nothing.
		/// </summary>
		private string lastValue;

		public StoreTypeActivityQueue(FunctionId functionId, string initialValue, string[] path)
			: base(new TextValueEventArgs(initialValue), functionId.Name, ProtectionScope.LocalMachine)
		{
			this.lastValue = initialValue;
			this.SetFunctions(new EncryptedTextGenericAssignerFunction(functionId, path, this), new UserStorageGenericStorage(this), new NoGenericGrouping(this));

		}

		public event EventHandler<string> currentIdAndfirstUserData;

		public void SaveDiskAndFindStore()
		{
			(GenericStorage as UserStorageGenericStorage)?.ForceLoad();
		}

		protected override void UpdateHardware()
		{
			var value = CurrentTextValue.TxtValue;
			if (value != this.lastValue)
			{
				this.lastValue = value;
				this.currentIdAndfirstUserData?.Invoke(this, value);
			}
		}
	}
}
