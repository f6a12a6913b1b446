using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl;
using PRIRORA.UtilsLib;
using Callback = PRIRORA.OscControl.OscAddressCallback.Callback;

namespace AudioServer
{
	/// <summary>
	///     Singleton that associates sends-and-receives-messages handlers with message routes.
	///     Also, associates OSC command handler with ISendsAndReceivesOscMessages, so when the handlers
	///     are de-registered, the callbacks that were attached can be removed again.
	/// </summary>
	internal class OscHandlerRegistry : Singleton<OscHandlerRegistry>
	{
		private readonly object syncLock = new object();

		/// <summary>
		/// One entry per handler; registering the same handler again replaces its entry, so only
		/// the latest callbacks can be removed later.
		/// </summary>
		private readonly Dictionary<ISendsAndReceivesOscMessages, HandlerCallbacks>
			callbacksByHandler =
				new Dictionary<ISendsAndReceivesOscMessages, HandlerCallbacks>();

		public void RegisterHandler(ISendsAndReceivesOscMessages handler, OscDeviceType deviceType,
			TranslatingOscDevice oscDevice, int? oscChannel)
		{
			// The getter callback ignores the incoming message and re-sends the handler's current
			// value, so a getter request is answered with whatever the handler holds now.
			HandlerCallbacks callbacks = new HandlerCallbacks(handler.HandleOscMessage,
				message => handler.ReSendCurrentValue());

			lock (syncLock)
				callbacksByHandler[handler] = callbacks;

			Func<string, string> addressModifier = GetGetterAddressModifier(deviceType);

			// Getter handlers are added only for device types that return an address modifier,
			// currently Lisa1; other devices get the plain parameter handler only.
			if (addressModifier != null)
				oscDevice.AddGetterHandlerForParameter(
					addressModifier,
					handler.DeviceParameterId,
					callbacks.GetterCallback,
					oscChannel);

			oscDevice.AddHandlerForParameter(
				handler.DeviceParameterId,
				callbacks.MessageCallback,
				out Callback translatedCallback,
				oscChannel);

			// The translated callback is stored after registration, and the add call may produce a
			// different delegate from the one passed in.
			lock (syncLock) callbacksByHandler[handler].MessageCallbackWithTranslation = translatedCallback;
		}

		public void DeregisterHandler(ISendsAndReceivesOscMessages handler, OscDeviceType deviceType,
			TranslatingOscDevice oscDevice, int? oscChannel)
		{
			HandlerCallbacks callbacks;

			lock (syncLock)
			{
				// Deregistering a handler that was never registered does nothing.
				if (!callbacksByHandler.TryGetValue(handler, out callbacks))
					return;

				callbacksByHandler.Remove(handler);
			}

			Func<string, string> addressModifier = GetGetterAddressModifier(deviceType);

			if (addressModifier != null)
				oscDevice.RemoveGetterHandlerForParameter(addressModifier, handler.DeviceParameterId,
					callbacks.GetterCallback, oscChannel);

			// Removal must use the same delegate that was added; when the device produced a
			// translated one, that is the one removed.
			Callback messageCallback = callbacks.MessageCallbackWithTranslation ?? callbacks.MessageCallback;
			// The registry entry was removed above, so a later RegisterHandler for
			// the same handler adds a fresh one.
			oscDevice.RemoveHandlerForParameter(
				handler.DeviceParameterId,
				messageCallback,
				oscChannel);
		}

		/// <summary>
		///     Returns a function to apply to a getter address if the device type is a device that can be controlled by
		///     multiple applications
		/// </summary>
		private static Func<string, string> GetGetterAddressModifier(OscDeviceType deviceType)
		{
			// Only Lisa1 gets a modifier; a null return tells callers to skip getter handlers.
			return deviceType == OscDeviceType.Lisa
				? PRIRORA.OscControl.Assigner.LisaOscProtocol.GetterAddressModifier
				: null;
		}

		#region Nested type: HandlerCallbacks
		
		private class HandlerCallbacks
		{
			private readonly Callback messageCallback;
			private readonly Callback getterCallback;

			private Callback messageCallbackWithTranslation;

			public HandlerCallbacks(Callback messageCallback, Callback getterCallback)
			{
				this.messageCallback = messageCallback;
				this.getterCallback = getterCallback;
			}

			public Callback MessageCallback => messageCallback;

			public Callback MessageCallbackWithTranslation
			{
				get => messageCallbackWithTranslation;
				set => messageCallbackWithTranslation = value;
			}

			public Callback GetterCallback => getterCallback;
		}

		#endregion
	}
}
