/*
 * Text function stored in user storage with no grouping. It raises an event carrying the new text
 * only when the hardware-update hook sees a value that differs from the last one reported.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System;

namespace PRIRORA.TempestDante
{
	class PluginCollectionActivityQueue : TextGenericFunction
	{
		/// <summary>
		/// Seeded with the initial value, so the event fires only once the text actually changes;
		/// the comparison is ordinal string equality.
		/// </summary>
		private string lastValue;

		public PluginCollectionActivityQueue(FunctionId functionId, string initialValue, string[] path)
			: base(new TextValueEventArgs(initialValue), false)
		{
			this.lastValue = initialValue;
			this.SetFunctions(new TextGenericAssignerFunction(functionId, path, this), new UserStorageGenericStorage(this), new NoGenericGrouping(this));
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
