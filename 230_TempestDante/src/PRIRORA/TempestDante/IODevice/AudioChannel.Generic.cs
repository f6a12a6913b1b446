/*
 * Keeps a channel's name and label parameters in step with the device and exposes them through
 * INamed and IMeterable. The constructor takes the meter-slot and overload-flag parameters from
 * DeviceParameters and links the flag to the slot. When the label parameter is updated, the
 * handler asks the device to set or remove the label, and it writes the old value back if the
 * request is refused or fails later. RefreshLabel writes the generated label and builds the
 * component name, adding the label only when it says more than the name.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice
{
	public abstract class AudioChannel<TParameterId> : DanteDeviceIO<TParameterId>, INamed, IMeterable where TParameterId : struct
	{
		private MeterSlotDeviceParameter _meterSlotParam;

		private SignalOverloadFlagDeviceParameter _signalOverloadFlagParams;

		public abstract StringDeviceParameter NameParameter { get; }

		public abstract StringDeviceParameter LabelParameter { get; }

		// INamed names this generation's members the other way round: its default name is this
		// channel's name, and its (user) name is this channel's label.
		StringDeviceParameter INamed.DefaultNameParameter => NameParameter;

		StringDeviceParameter INamed.NameParameter => LabelParameter;

		void INamed.RegisterForNameChanges() => RegisterForLabelChanges();

		void INamed.UnregisterForNameChanges() => UnregisterForLabelChanges();

		public void RefreshDefaultName() => RefreshName();

		void INamed.RefreshName() => RefreshLabel();

		bool INamed.RequestSetName(string newName, Action actionOnFailure) => RequestSetLabel(newName, actionOnFailure);

		bool INamed.RequestRemoveName(Action actionOnFailure) => RequestRemoveLabel(actionOnFailure);

		protected AudioChannel(IProvidesChannelDomains domainsProvider)
			: base(domainsProvider)
		{
			// Only the first parameter of each type is used. Either one stays null when
			// DeviceParameters has none, and the link step then does nothing.
			MeterSlotParameter = base.DeviceParameters.OfType<MeterSlotDeviceParameter>().FirstOrDefault();
			SignalOverloadFlagParameter = base.DeviceParameters.OfType<SignalOverloadFlagDeviceParameter>().FirstOrDefault();
			// Must run after both properties are set, because it copies MeterSlotParameter into
			// the overload flag.
			LinkOverloadFlagToMeterSlot();
		}

		public virtual void RegisterForLabelChanges()
		{
			StringDeviceParameter labelParameter = LabelParameter;
			if (labelParameter != null)
			{
				// Each call adds another handler, so each update would then send one request per
				// call. Pair every call with UnregisterForLabelChanges.
				labelParameter.ValueUpdated += new EventHandler<ParameterValueUpdatedEventArgs<string>>(OnLabelParameterValueUpdated);
			}
		}

		private void OnLabelParameterValueUpdated(object sender, ParameterValueUpdatedEventArgs<string> e)
		{
			// A null value is ignored, an empty string asks the device to remove the label, and
			// any other text asks it to set that label.
			if (e?.Value != null)
			{
				Action actionOnFailure = () => LabelChangeRequestFailed(e.OldValue);
				if (!((e.Value.Length == 0)
					? RequestRemoveLabel(actionOnFailure)
					: RequestSetLabel(e.Value, actionOnFailure)))
				{
					// A request that is refused at once restores the old value in a continuation
					// about 25 ms later, not inside this handler call.
					Task.Delay(25).ContinueWith(task => actionOnFailure());
				}
			}
		}

		public abstract bool RequestSetLabel(string newLabel, Action actionOnFailure);

		public abstract bool RequestRemoveLabel(Action actionOnFailure);

		protected void LabelChangeRequestFailed(string oldValue)
		{
			// Puts the previous value back through ProcessNativeValue so the parameter shows the
			// device's label again. Does nothing when there is no label parameter.
			LabelParameter?.ProcessNativeValue(oldValue);
		}

		public virtual void UnregisterForLabelChanges()
		{
			StringDeviceParameter labelParameter = LabelParameter;
			if (labelParameter != null)
			{
				labelParameter.ValueUpdated -= new EventHandler<ParameterValueUpdatedEventArgs<string>>(OnLabelParameterValueUpdated);
			}
		}

		public void RefreshName()
		{
			// Unlike RefreshLabel, this has no null check, so NameParameter must be non-null here.
			NameParameter.ProcessNativeValue(GenerateName());
		}

		public void RefreshLabel()
		{
			StringDeviceParameter labelParameter = LabelParameter;
			if (labelParameter != null)
			{
				string text = GenerateName();
				string text2 = GenerateLabel();
				labelParameter.ProcessNativeValue(text2);
				// Example with Number 3 and name "3": a label of "", "3" or "03" (parses to 3)
				// pushes just "3", while "Vocals" pushes "3: Vocals".
				if (string.IsNullOrEmpty(text2) || (uint.TryParse(text2, out var result) && result == Number) || text2.Equals(text))
				{
					PushComponentName(text);
				}
				else
				{
					PushComponentName(text + ": " + text2);
				}
			}
		}

		protected virtual string GenerateName()
		{
			// The invariant culture keeps the number's text the same on every system locale.
			return Number.ToString(CultureInfo.InvariantCulture);
		}

		protected virtual string GenerateLabel()
		{
			return string.Empty;
		}

		public MeterSlotDeviceParameter MeterSlotParameter
		{
			get
			{
				return _meterSlotParam;
			}
			private set
			{
				_meterSlotParam = value;
			}
		}

		public SignalOverloadFlagDeviceParameter SignalOverloadFlagParameter
		{
			get
			{
				return _signalOverloadFlagParams;
			}
			private set
			{
				_signalOverloadFlagParams = value;
			}
		}

		private void LinkOverloadFlagToMeterSlot()
		{
			SignalOverloadFlagDeviceParameter signalOverloadFlagParameter = SignalOverloadFlagParameter;
			if (signalOverloadFlagParameter != null)
			{
				signalOverloadFlagParameter.MeterSlotParameter = MeterSlotParameter;
			}
		}
	}
}
