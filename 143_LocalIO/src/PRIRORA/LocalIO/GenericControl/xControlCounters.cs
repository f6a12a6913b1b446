namespace PRIRORA.LocalIO.GenericControl
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using PRIRORA.AssignerLib;
	using PRIRORA.AssignerLib.FunctionViewer;
	using PRIRORA.ConsoleRouting;
	using PRIRORA.ConsoleRouting.RemoteClientSupport;
	using PRIRORA.DspIO;
	using PRIRORA.IODevice.GenericControl;
	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.GenericControl;
	using PRIRORA.SolraLor.Parameters;
	using PRIRORA.SolraLor.Permissions;
	using PRIRORA.IOCard;
	using PRIRORA.IODevice;
	using PRIRORA.IOCard.Adc;
	using PRIRORA.LocalIO;
	using PRIRORA.NetworkTypes;
	using PRIRORA.NetworkTypes.IODevice;
	using PRIRORA.RouterCard;
	using PRIRORA.RouterCard.GenericControl;
	using PRIRORA.RoutingEngine.IO;
	using PRIRORA.Severity;
	using PRIRORA.RalneRen.Platform.SettingsViewer;
	using PRIRORA.TempestUtils;
	using PRIRORA.AudioEngineLib.IO;
	using PRIRORA.GenericFunctionLib;
	using PRIRORA.IOCard.GenericControl;
	using PRIRORA.UtilsLib;

	/// <summary> A Assigner function to set the status of the I/O card </summary>
	internal sealed class CardPresenceChecker : OutputOnlyAssignerFunction
	{
		private readonly CardDriver cardDriver;

		/// <summary> Construct a new card presence checker </summary>
		/// <param name = "card">The card to check the presence of</param>
		/// <param name = "cardNo">The card number it's on</param>
		public CardPresenceChecker(int cardNo, CardDriver card)
			: base("IsFitted", AssignerRegularity.Slow, cardNo, 0, DisplayAs.DefaultDisplay)
		{
			// Stored before any handler is attached, because SendPresenceStatus reads this field
			// whenever the card raises IsFittedChanged.
			cardDriver = card;
			// On a console, or when pretending to be one, the LED follows the real card; otherwise
			// it is derived from the model or forced on.
			if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
			{
				cardDriver.IsFittedChanged += SendPresenceStatus;
				SendLed(cardDriver.IsFitted);
			}
			else
			{
				// Regular is compared with the value 2 as it stands; only that case tracks the
				// current model, and every other off-console case shows the card as fitted.
				if (Regular == 2)
				{
					SendUnknown();
					// Re-evaluated on each model change so the LED follows the selected model; the
					// handler is never removed.
					SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.ValueChanged +=
						UpdateToolBrickStatus;
				}
				else
				{
					SendLed(true);
				}
			}
		}
		
		// ReSharper disable once UnusedParameter.Local
		/// <summary>Update the brick status with the toolbar</summary>
		/// <param name="sender">The object the event comes from</param>
		/// <param name="e">The event args</param>
		private void UpdateToolBrickStatus(object sender, EventArgs e)
		{
			SendUnknown();
		}

		/// <summary>
		/// Only these models report a fitted card when not running on a console; any other model
		/// shows the LED off.
		/// </summary>
		private static readonly HashSet<Model> ModelsWithFittedBricks = new HashSet<Model>(new[]
		{
			Model.Madi,
			Model.MadiPr,
			Model.MadiPrGold,
			Model.MixBus
		});

		/// <summary> Send unknown indicated to display</summary>
		private void SendUnknown()
		{
			var modal = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
			SendLed(ModelsWithFittedBricks.Contains(modal));
		}

		/// <summary> Send LED indication to say card is present </summary>
		/// <param name = "isFitted">If card is present</param>
		private void SendLed(bool isFitted)
		{
			SendToDisplays(isFitted ? LedValueEventArgs.On : LedValueEventArgs.Off);
		}

		/// <summary> Function for card's IsFittedChanged event </summary>
		/// <param name = "sender">The sending object</param>
		/// <param name = "e">The event args</param>
		private void SendPresenceStatus(object sender, EventArgs e)
		{
			SendLed(cardDriver.IsFitted);
		}
	}

	/// <summary> A class for the firmware version header </summary>
	internal sealed class FirmwareVersionHeaderFunction : OutputOnlyAssignerFunction
	{
		private readonly CardDriver cardDriver;
		private readonly int cardNo;
		/// <summary> Constructor for the class </summary>
		/// <param name = "card">The selected I/O card</param>
		/// <param name = "cardNo">The card number</param>
		public FirmwareVersionHeaderFunction(int cardNo, CardDriver card)
			: base("Firmware", AssignerRegularity.Slow, cardNo, 0, DisplayAs.Information)
		{
			cardDriver = card;
			this.cardNo = cardNo;
			// Both events resend the version, so it appears once the card is fitted and refreshes
			// when the firmware changes.
			cardDriver.IsFittedChanged += IsFitted;
			cardDriver.FirmwareVersionChanged += CardOnFirmwareVersionChanged;
			SendInformation();
		}

		// ReSharper disable once UnusedParameter.Local
		private void CardOnFirmwareVersionChanged(object sender, EventArgs e)
		{
			SendInformation();
		}

		// ReSharper disable once UnusedParameter.Local
		/// <summary>Function for card's IsFittedChanged event</summary>
		/// <param name = "sender">The sending object</param>
		/// <param name = "e">The event args</param>
		private void IsFitted(object sender, EventArgs e)
		{
			SendInformation();
		}

		/// <summary> Send infromation, if the card is fitted </summary>
		private void SendInformation()
		{
			// Nothing is sent while the card is absent, so displays keep whatever they last showed
			// instead of being cleared.
			if (!cardDriver.IsFitted)
			{
				return;
			}

			var dspDriver = RouterCardHost.DspDriver;
			var ioFirmwareUpdater = dspDriver.IoFirmwareUpdater;
			// The firmware version is read at send time, so a refresh always reports the card's
			// current value.
			var info = new VersionedComponentInfo("Internal I/O", cardDriver.FirmwareVersion, cardNo, 0, true);
			var data = ioFirmwareUpdater.VersionDataBuilder.Get023VersionData(info, cardNo);
			var value = new VersionData[] { data };
			SendToDisplays(new VersionListValueEventArgs(value));
		}
	}

	/// <summary> Gain Assigner function to set the DAC Gain </summary>
	internal sealed class MultiDacGainFunction : PRIRORA.RouterCard.GenericControl.Functions.MultiDacGainFunction
	{
		private readonly Card041 router;
		/// <summary> Constructor for the class </summary>
		/// <param name = "router">the internal router card</param>
		/// <param name = "cardNo">The card number</param>
		public MultiDacGainFunction(Card041 router, int cardNo)
			: base("DacGain", AssignerRegularity.Slow, cardNo, 0)
		{
			this.router = router;
		}

		/// <summary> Update the Hardware </summary>
		protected override void UpdateHardware()
		{
			// One gain value is applied to every DAC on the router card; per-channel gains are
			// overwritten.
			var value = CurrentRealValue.RealValue;
			var settings = new DacSettings
			{
				Gain = value
			};

			foreach (var dac in router.Dacs())
			{
				dac.ApplySettings(settings);
			}
		}
	}

	/// <summary> A Assigner function to store the IO settings of the card </summary>
	internal sealed class IOSettingsAssignerFunction : AssignerFunction
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("LocalIO.RouterCardIOSettingsAssignerFunction");
		private readonly Card041 router;

		/// <summary> Constructor for the class </summary>
		/// <param name = "cardNo">The card number</param>
		/// <param name = "router">The internal router card</param>
		public IOSettingsAssignerFunction(int cardNo, Card041 router)
			: base("IOSettings", AssignerRegularity.Slow, cardNo, 0, DisplayAs.Text, null, InputValidity.Invalid, OutputValidity.Invalid, DisplayUnits.GenericText, LedColourType.Amber, true)
		{
			this.router = router;
			// Handlers are registered before the first snapshot, so a change raised during
			// construction still triggers a resend.
			RegisterCardSettingsChangedHandlers();
			GetIOSettings();
		}

		/// <summary> Register for settings changed events </summary>
		private void RegisterCardSettingsChangedHandlers()
		{
			// Any settings change on any ADC, DAC or RENSAVIA pair resends the whole card snapshot
			// rather than just the changed entry.
			Register(router.Adcs());
			Register(router.Dacs());
			Register(router.RensaviaInputPairs());
			Register(router.RensaviaOutputPairs());
		}

		/// <summary> Register to receive event </summary>
		/// <param name = "cards">The cards</param>
		/// <typeparam name = "T">A type of Settings</typeparam>
		private void Register<T>(IEnumerable<CardIO<T>> cards)
		{
			foreach (var card in cards)
			{
				card.DeviceIO.SettingsChanged += Refresh;
			}
		}

		/// <summary> Get Input/Output settings </summary>
		public void GetIOSettings()
		{
			var values = new DeviceSettings[] { BuildIOSettings() };

			var eventArgs = new DevicesSettingsValueEventArgs(values);
			SendToDisplays(eventArgs);
		}

		/// <summary> Build the current Input/Output settings of the card </summary>
		/// <returns>The settings of all inputs and outputs</returns>
		public InternalIOSettings BuildIOSettings()
		{
			// ToArray takes a snapshot so later hardware changes do not alter a message that has
			// already been sent.
			return new InternalIOSettings
			{
				Adcs = router.AdcSettings().ToArray(),
				Dacs = router.DacSettings().ToArray(),
				RensaviaInputs = router.RensaviaInputPairSettings().ToArray(),
				RensaviaOutputs = router.RensaviaOutputPairSettings().ToArray()
			};
		}

		// ReSharper disable once UnusedParameter.Local
		/// <summary> Refresh the settings </summary>
		/// <param name = "sender">Reference to the calling object</param>
		/// <param name = "e">The event</param>
		private void Refresh(object sender, SettingsEventArgs e)
		{
			GetIOSettings();
		}

		/// <summary> Receive refresh requests </summary>
		/// <param name = "e">The Value event args</param>
		protected override void Input(ValueEventArgs e)
		{
			trace.TraceEvent(TraceEventType.Information, 0, "{0} got request to refresh", Id);
			// Any other kind of input is traced as a request but otherwise ignored.
			if (e is DevicesSettingsValueEventArgs)
			{
				GetIOSettings();
			}
		}
	}

	/// <summary> A Assigner function to store the settings of the card </summary>
	internal sealed class IOMicSlotSettingsAssignerFunction : AssignerFunction
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("LocalIO.ChangeRouterCardIoSettingsAssignerFunction");
		private readonly Card041 router;

		/// <summary> Constructor for the class </summary>
		/// <param name = "cardNo">The card number</param>
		/// <param name = "router">the internal router card</param>
		public IOMicSlotSettingsAssignerFunction(int cardNo, Card041 router)
			: base("IOSettingsChange", AssignerRegularity.Slow, cardNo, 0, DisplayAs.Text, null, InputValidity.Invalid, OutputValidity.Invalid, DisplayUnits.GenericText, LedColourType.Amber, true)
		{
			this.router = router;
			FindEditor(router.Adcs());
			FindEditor(router.Dacs());
			FindEditor(router.RensaviaInputPairs());
			FindEditor(router.RensaviaOutputPairs());
		}

		/// <summary> Find the settings editor of the passed cards </summary>
		/// <param name = "cards">The cards to edit settings for</param>
		/// <typeparam name = "T">The settings type</typeparam>
		private void FindEditor<T>(IEnumerable<CardIO<T>> cards)
		{
			foreach (var card in cards)
			{
				var ioCard = card;
				// The loop variable is copied so each handler reports its own IndexOnCard; each
				// change is sent as a single indexed entry, unlike the full snapshot in
				// IOSettingsAssignerFunction.
				ioCard.DeviceIO.SettingsChanged += (sender, e) => SendToDisplays(new DeviceIOSettingsValueEventArgs
				{
					SettingsIndex = ioCard.IndexOnCard,
					Settings = e.Settings
				});
			}
		}

		/// <summary> Collect VALUE_EVENT_ARGS through Map function and send to the IO card HAL </summary>
		/// <param name = "e">event Args</param>
		protected override void Input(ValueEventArgs e)
		{
			var args = e as DeviceIOSettingsValueEventArgs;
			if (args != null)
			{
				try
				{
					// A false result and an exception both show the same error on the displays;
					// the exception is then rethrown to the caller.
					if (!router.TryApplyIOSettings(args.SettingsIndex, args.Settings))
					{
						SendMessage(new ErrorMsgEventArgs("Failed to apply settings to device.", MsgAssignerArgs.StatusMessageDuration.MediumOrLonger));
						trace.TraceEvent(TraceEventType.Error, 0, "Failed to apply settings to device");
					}
				}
				catch (Exception exception)
				{
					SendMessage(new ErrorMsgEventArgs("Failed to apply settings to device.", MsgAssignerArgs.StatusMessageDuration.MediumOrLonger));
					trace.TraceEvent(TraceEventType.Error, 0, "Failed to apply settings to device with {0}", exception);
					throw;
				}
			}
		}
	}

	/// <summary> Attaches the ADC inputs of the I/O card to their parameter control slots </summary>
	internal sealed class AdcControlSlots
	{
		/// <summary> Constructor for the class </summary>
		/// <param name = "card">The I/O card holding the ADCs</param>
		/// <param name = "cardNo">The card number</param>
		public AdcControlSlots(CardDriver card, int cardNo)
		{
			// Zip stops at the shorter sequence: with fewer than 16 ADCs the extra slots get no
			// ADC, and ADCs beyond 16 are left unattached.
			foreach (var pair in CreateSlots(cardNo).Zip(card.Adcs, (slot, adc) => new { slot, adc }))
			{
				pair.slot.AttachAdc(pair.adc);
			}
		}

		/// <summary> Create the ADC parameter control slots for the card </summary>
		/// <param name = "cardNo">The card number</param>
		/// <returns>One slot per connector column</returns>
		private static IEnumerable<AdcParametersControlSlot> CreateSlots(int cardNo)
		{
			// Columns are numbered from 1 to 16, so slot n drives the nth ADC listed by the card.
			return Enumerable.Range(1, 16).Select(column => new AdcParametersControlSlot(AssignerRegularity.Slow, cardNo, 0, column));
		}
	}
}
