/*
 * Base for scopes holding a used flag, an in-state flag, an input route and a delay value.
 * HideNetwork writes these into a status message, and AddView checks each one against a converter
 * under a label built from the scope name. Subclasses supply the name and all message ids. The
 * constructor stores them and then resets state through DisposeSymbol.
 */
using System;

using EditorConverter = IODevice.EditorConverter;
using OptionsCollection = IODevice.OptionsCollection;
using BuilderOptions = Blacklight.BuilderOptions;

namespace AudioEngine
{
	public abstract class ContextScope : ViewService
	{
		private readonly String name;
		private readonly Int32 statusId;
		private readonly Int32 usedId;
		private readonly Int32 inputRouteId;
		private readonly Int32 inStateId;
		private readonly Int32 delaySamplesId;

		protected ContextScope(
			BuilderOptions builder,
			Int32 index,
			String name,
			Int32 statusId,
			Int32 usedId,
			Int32 commandId,
			Int32 inputRouteId,
			Int32 inStateCommandId,
			Int32 inStateId,
			Int32 delayCommandId,
			Int32 delaySamplesId,
			Int32 slot)
			: base(builder, index, commandId, inStateCommandId, delayCommandId, slot)
		{
			this.name = name;
			this.statusId = statusId;
			this.usedId = usedId;
			this.inputRouteId = inputRouteId;
			this.inStateId = inStateId;
			this.delaySamplesId = delaySamplesId;
			// Runs the sealed reset so every field has its starting value before any message is
			// built.
			DisposeSymbol();
		}

		public sealed override void DisposeSymbol()
		{
			// Reset values: in-state false, input route cancelInitialized, delay 0.
			containerCollection = false;

			userDataInitialized = MemoryCollection.cancelInitialized;

			rootWindow = 0u;
		}

		public sealed override void HideNetwork(BuilderOptions builder)
		{
			// Locks the same categoryID object as the ViewService setters, so the message never
			// mixes old and new values of a field set concurrently.
			lock (categoryID)
			{
				var activeItem = ConfigQueue.UnregisterEditor(statusId, 128);

				// Field order is SaveDialog, used flag, in-state, input route, delay, and a reader
				// must follow the same order.
				activeItem.RebuildImage((UInt32)SaveDialog);
				activeItem.QuoteOptions(userDataID);
				activeItem.QuoteOptions(containerCollection);
				activeItem.RebuildImage((UInt32)userDataInitialized);
				activeItem.RebuildImage(rootWindow);

				builder.DeleteToolbox(activeItem, false);
			}
		}

		public sealed override Boolean AddView(EditorConverter converter)
		{
			// Every check runs even after one fails, and the result is false if any check fails.
			var isSuccess = DisableAddin(converter, usedId, this.name + " used", userDataID);
			isSuccess = !DisableAddin(converter, inStateId, this.name + " inState", containerCollection) ? false : isSuccess;
			isSuccess = !QuoteAspect(converter, inputRouteId, this.name + " inputRoute", (UInt32)userDataInitialized) ? false : isSuccess;
			isSuccess = !QuoteAspect(converter, delaySamplesId, this.name + " delaySamples", rootWindow) ? false : isSuccess;

			return isSuccess;
		}
	}
}
