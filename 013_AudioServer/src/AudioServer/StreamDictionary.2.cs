using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
	abstract class StreamDictionary<TValue> : GenericFunction.NetworkInvoker<TValue>
		where TValue : struct
	{
		protected StreamDictionary(
			string name,
			AssignerRegularity regularity,
			int cardNumber,
			int portNumber,
			string[] valueNames,
			TValue defaultValue,
			bool isTransient)
			: base(new EnumValueEventArgs<TValue>(defaultValue))
		{
			// Slave regularities get the StoreSet serializer and all others get LineContext;
			// transient settings get ControlEventArgs instead of master storage.
			var converter =
				new EmulatorConverter<TValue>(name, regularity, cardNumber, portNumber, valueNames, this, DisplayAs.DeviceSetting);
			OptionsSerializer serializerChoice;
			if (!regularity.IsSlaveRegularity())
			{
				serializerChoice = new LineContext(this);
			}
			else
			{
				serializerChoice = new StoreSet(this);
			}

			OptionsSerializer serializer = serializerChoice;
			CommandScope scopeChoice;
			if (!isTransient)
			{
				scopeChoice = new StoreTree(this, GenericStorageProjectItemType.Master);
			}
			else
			{
				scopeChoice = new ControlEventArgs(this);
			}

			CommandScope scope = scopeChoice;
			UnregisterTextFile(converter, scope, serializer);
			// Transient settings are registered first and then shown with input disabled.
			if (isTransient)
			{
				converter.SetInputValidity(InputValidity.Disabled, true);
			}
		}
	}
}
