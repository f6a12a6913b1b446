/*
 * Holds a text value and raises captionCollectionAnduserDataMap from UpdateHardware only when the
 * current text differs from the last one seen. The constructor wires the assigner, user-storage
 * and no-grouping helpers around it.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TempestDante
{
	class RegistryLayoutOutlineAttribute : TextGenericFunction
	{
		private string lastText;
		public RegistryLayoutOutlineAttribute(FunctionId functionId, string initialText, string[] options) :
			base(new TextValueEventArgs(initialText), false)
		{
			// Seeding with the initial text means an update that still carries that text raises no
			// event.
			lastText = initialText;
			this.SetFunctions(new TextGenericAssignerFunction(functionId, options, this),
				new UserStorageGenericStorage(this),
				new NoGenericGrouping(this));
		}

		public event System.EventHandler<string> captionCollectionAnduserDataMap;

		public void AllocateDevice()
		{
			((this.GenericStorage as UserStorageGenericStorage) as FileStorageGenericStorage)?.ForceLoad();
		}

		protected override void UpdateHardware()
		{
			var value = this.CurrentTextValue.TxtValue;
			if (value != lastText)
			{
				lastText = value;
				captionCollectionAnduserDataMap?.Invoke(this, value);
			}
		}
	}
}
